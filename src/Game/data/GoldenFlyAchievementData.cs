using Game.scenes.global;
using Godot;
using System;

namespace Game.data;

/// <summary>
/// Data for achievement about eating golden fly.
/// </summary>
public partial class GoldenFlyAchievementData : AchievementData
{
	/// <summary>
	/// How many flies should be eaten to unlock the achievement.
	/// </summary>
	[Export]
	public int TotalFliesEaten { get; set; }

	public override void Listen()
	{
		GlobalEventManager.Listen("EAT_GOLDEN_FLY", GetInstanceId().ToString(), GoldenFlyEaten);
	}

	private void GoldenFlyEaten(IGameEvent obj)
	{
		// Compares the saved running total, not the event; with TotalFliesEaten 10 it completes on
		// the first event seen at 10 or more.
		if (GlobalCurrentRunManager.SaveData.GoldenFliesEaten >= TotalFliesEaten)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);
			GlobalEventManager.Ignore("EAT_GOLDEN_FLY", GetInstanceId().ToString());
		}
	}
}
