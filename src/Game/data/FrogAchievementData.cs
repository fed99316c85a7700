using Game.scenes.global;
using Godot;
using System;
using System.Linq;

namespace Game.data;

/// <summary>
/// Data for achievement about discovering frogs.
/// </summary>
public partial class FrogAchievementData : AchievementData
{
	/// <summary>
	/// How many frogs should be discovered to unlock the achievement.
	/// </summary>
	[Export]
	public int FrogsDiscovered { get; set; }

	public override void Listen()

	{
		// Null entries are not counted, e.g. three keys with one null value count as two
		// discovered.
		if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Count(p => p != null) >= FrogsDiscovered)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);

		}
		else
		{
			GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
		}
	}

	private void NewFrogDiscovered(string frogId)
	{
		if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Count(p => p != null) >= FrogsDiscovered)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);
			// Unsubscribed after completing so later discoveries do not complete it again.
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
		}
	}
}
