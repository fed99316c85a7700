/*
 * Godot resource with per-rarity settings. ShopFrogPackData scales a frog's growth time and prices
 * by its rarity's growth and price multipliers.
 */
using Godot;
using Godot.Collections;

namespace Game.data;

public partial class RarityData : Resource
{
	[Export] public string Id { get; set; }
	[Export] public string Name { get; set; }
	[Export] public Color Color { get; set; }
	[Export] public int Order { get; set; }
	[Export] public int ShopDropWeight;
	[Export] public double FrogIncomeMultiplier;
	[Export] public double FrogPriceMultiplier;
	[Export] public float FrogGrowthMultiplier;
}
