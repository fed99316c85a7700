/*
 * Completes an achievement once every frog in the pack named by FrogPackId is discovered. Listen
 * checks right away and completes at once if the pack is already done, otherwise it subscribes to
 * NewFrogType. A new frog type triggers a recheck only when it belongs to the watched pack, and
 * the handler detaches itself after completing.
 */
using Game.scenes.global;
using Godot;
using System.Linq;

namespace Game.data;

public partial class FrogPackAchievementData : AchievementData
{
	[Export]
	public string FrogPackId { get; set; }


	public override void Listen()
	{
		if (IsPackFullyDiscovered())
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
		// The saved frog is looked up by id to find which shop pack it came from.
		var frogSave = GlobalCurrentRunManager.SaveData.Frogs.Where(p => p.Id == frogId).FirstOrDefault();
		var frogData = GlobalDataManager.GetFrogDataFromFrogSave(frogSave);
		var packData = GlobalDataManager.ShopFrogPackDataRaw[frogData.ShopPackDataId];

		if (packData.Id == FrogPackId && IsPackFullyDiscovered())
		{
			GlobalAchievementManager.CompleteAchievementById(Id);
			GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
		}
	}
	/// <summary>
	/// Check if we have found all the frogs in the pack.
	/// </summary>
	/// <returns>True if packe is fully discovered.</returns>
	private bool IsPackFullyDiscovered()
	{
		foreach (var frogEntry in GlobalDataManager.Packs[FrogPackId].AvailableFrogs)
		{
			if (GlobalCurrentRunManager.SaveData.DiscoveredFrogs[frogEntry.Frog.Id] == null)
			{
				return false;
			}
		}

		return true;
	}
}
