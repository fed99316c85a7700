/*
 * Completes an achievement when a bred frog has exactly two pending qualities that are EPIC or
 * LEGENDARY. Listen subscribes to FROG_BREED keyed by the instance id, and the handler
 * unsubscribes with that same key once the achievement completes.
 */
using Game.scenes.global;
using Godot;
using System;
using static Game.scenes.global.GlobalAchievementManager;
using static Game.scenes.global.GlobalDataManager;

namespace Game.data;

/// <summary>
/// Data for achievement when a bred frog gets two epic or legendary qualities.
/// </summary>
public partial class DoubleEpicBreedingAchievementData : AchievementData
{
	public override void Listen()
	{
		GlobalEventManager.Listen("FROG_BREED", GetInstanceId().ToString(), FrogHasBreed);
	}

	private void FrogHasBreed(IGameEvent gameEvent)
	{
		if (gameEvent is FrogBreedEvent frogBreedEvent)
		{
			FrogSaveData frog = frogBreedEvent.FrogSaveData;

			var epicCount = 0;

			foreach (var pendingQuality in frog.PendingQualities)
			{
				if (pendingQuality.QualityId == "EPIC" ||
				    pendingQuality.QualityId == "LEGENDARY")
				{
					epicCount++;
				}
			}

			// This is an exact match, so a frog with three such qualities does not complete it.
			if (epicCount == 2)
			{
				GlobalAchievementManager.CompleteAchievementById(Id);
				GlobalEventManager.Ignore("FROG_BREED", GetInstanceId().ToString());

			}
		}
	}
}
