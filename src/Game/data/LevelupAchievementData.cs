using Game.scenes.global;
using Godot;

namespace Game.data;

/// <summary>
/// Data for achievement about reaching a level.
/// </summary>
public partial class LevelupAchievementData : AchievementData
{
	/// <summary>
	/// The level to reach.
	/// </summary>
	[Export]
	public int Level { get; set; }

	public override void Listen()
	{

	}

	/// <summary>
	/// Completes when the given level reaches or passes Level, e.g. Level 5 on levels 5 or 7.
	/// </summary>
	private void LeveledUp(int level)
	{
		if (level >= Level)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);
		}
	}
}
