using Game.scenes.global;
using Godot;
using System;

namespace Game.data;

/// <summary>
/// Data for achievement about discovering epic frogs.
/// </summary>
public partial class EpicFrogAchievementData : AchievementData
{
	/// <summary>
	/// How many epic frogs should be discovered to unlock the achievement.
	/// </summary>
	[Export]
	public int EpicFrogsDiscovered { get; set; }

	public override void Listen()

	{
		// Checked at start so a save already past the target completes without waiting for another
		// frog to grow.
		if (GlobalCurrentRunManager.SaveData.TotalEpicFrogsDiscovered >= EpicFrogsDiscovered)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);

		}
		else
		{
			GlobalEventManager.Listen("FROG_GROWN", GetInstanceId().ToString(), FrogHasGrown);
		}
	}

	private void FrogHasGrown(IGameEvent obj)
	{
		if (obj is FrogGrownEvent frogGrownEvent)
		{
			// The event itself is not read; only the saved total is compared.
			if (GlobalCurrentRunManager.SaveData.TotalEpicFrogsDiscovered >= EpicFrogsDiscovered)
			{
				GlobalAchievementManager.CompleteAchievementById(Id);
				GlobalEventManager.Ignore("FROG_GROWN", GetInstanceId().ToString());

			}
		}

	}
}
