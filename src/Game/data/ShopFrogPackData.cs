/*
 * Defines a shop frog pack and works out a frog's growth time and prices. Each one starts from the
 * pack's base value and multiplies it by factors that GlobalDataManager looks up from the frog's
 * save data.
 */
using Game.scenes.@global;
using Godot;
using Godot.Collections;

namespace Game.data;

public partial class ShopFrogPackData : Resource
{
	[Export] public string Id { get; set; }
	[Export] public string Name { get; set; }
	[Export] public int FrogLevel { get; set; }
	[Export] public int LevelUnlocked { get; set; }
	[Export] public bool LockForDemo { get; set; }
	[Export] public double Price { get; set; }
	[Export] public double StartingFrogIncome { get; set; }
	[Export] public double StartingFrogPrice { get; set; }
	[Export] public double StartingBabyFrogPrice { get; set; }
	[Export] public int StartingFrogGrowth { get; set; }
	[Export] public double FrogStatIncreasePercentage { get; set; }
	[Export] public Color Color { get; set; }

	public int GetGrowthTime(FrogSaveData frogSaveData)
	{
		// The whole product is cast to int, so any fraction is dropped: 10 × 1.5 × 0.9 = 13.5
		// gives 13.
		return (int)(StartingFrogGrowth *
		             GlobalDataManager
			             .GetRarityByFrogSave(frogSaveData).FrogGrowthMultiplier *
		             GlobalDataManager
			             .GetFrogDataFromFrogSave(frogSaveData)
			             .GrowthTimeOffsetMultiplier);
	}

	public double GetFrogPrice(FrogSaveData frogSave)
	{
		// FROG_SELL_MULTI is read as a percentage bonus, so a stat of 20 gives a factor of 1.2.
		// The multiplier of the frog's highest quality also applies.
		return (StartingFrogPrice *
		        GlobalDataManager.GetRarityByFrogSave(frogSave).FrogPriceMultiplier *
		        GlobalDataManager.GetFrogDataFromFrogSave(frogSave).PriceOffsetMultiplier *
		        GlobalDataManager.GetHighestQualityByFrogSave(frogSave).FrogSellValueMultiplier *
		        (1 + GlobalCurrentRunManager.SaveData.Stats["FROG_SELL_MULTI"] / 100d));
	}

	public double GetBabyFrogPrice(FrogSaveData frogSaveData)
	{
		// Works like GetFrogPrice, but starts from the baby price and leaves out the quality
		// multiplier.
		return (StartingBabyFrogPrice *
		        GlobalDataManager.GetRarityByFrogSave(frogSaveData).FrogPriceMultiplier *
		        GlobalDataManager.GetFrogDataFromFrogSave(frogSaveData).PriceOffsetMultiplier *
		        (1 + GlobalCurrentRunManager.SaveData.Stats["FROG_SELL_MULTI"] / 100d));
	}
}
