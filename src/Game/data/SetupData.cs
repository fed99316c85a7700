/*
 * Godot resource with run setup values. If not set elsewhere, prestige needs 100 discovered frogs
 * and adds a stat increase of 25.
 */
using Game.scenes.@global;
using Godot;
using Godot.Collections;

namespace Game.data;

public partial class SetupData : Resource
{
	[Export] public double StartingMoney { get; set; }
	[Export] public int PrestigeNeededFrogsDiscovered { get; set; } = 100;
	[Export] public double PrestigeFrogStatIncrease { get; set; } = 25;
	[Export] public int BreedingNeededFrogsDiscovered { get; set; }
	[Export] public double BreedingCostMultiplyer { get; set; }
}
