using Godot;
using Game.scenes.global;

namespace Game.data;

///
/// Declared that you have more than x amount of gold.
///
public partial class MoneyAchievementData : AchievementData
{
	/// <summary>
	/// The amount of gold.
	/// </summary>
	[Export]
	public double Amount { get; set; }


	public override void Listen()
	{
		// Strictly greater: with Amount 1000, holding exactly 1000 gold does not complete it.
		if (GlobalCurrentRunManager.SaveData.CurrentGold > Amount)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);
		}
		else
		{
			GlobalCurrentRunManager.Instance.GoldChanged += GoldChanged;
		}
	}

	private void GoldChanged(double amount)
	{
		if (GlobalCurrentRunManager.SaveData.CurrentGold > Amount)
		{
			GlobalAchievementManager.CompleteAchievementById(Id);

			// Unsubscribed once complete so later gold changes are not checked.
			GlobalCurrentRunManager.Instance.GoldChanged -= GoldChanged;
		}
	}
}
