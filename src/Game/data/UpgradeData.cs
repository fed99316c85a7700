using Godot;
using System.Linq;

namespace Game.data;
/// <summary>
/// Defines the base cost values for the flat upgrades. To actually purchase the upgrades there is <see cref="FlatUpgradeModule"/>
/// </summary>
public abstract partial class UpgradeData : Resource
{
    /// <summary>
    /// Returns the value for the current state of upgrades from <see cref="StatsComponent.GetStatForID(string)"/>.<br/>
    /// Functions as an index into the stat given in <see cref="StatId"/>.
    /// </summary>
    /// <returns>Floating point 64bit value for the stat given in <see cref="StatId"/></returns>
    public abstract double CalculateValue();
    /// <summary>
    /// Key into the save data's upgrade purchase counts, so it must be unique and match the saved
    /// entry.
    /// </summary>
    [Export] public string Id { get; set; }
    [Export] public bool Enabled { get; set; }
    /// <summary>
    /// NOT SET IN INSPECTOR; configued in <see cref="UpgradeModule.ApplyUpgradeProperties(UpgradeData)"/>
    /// </summary>
    [Export] public string Name { get; set; }
    [Export] public int LevelUnlocked { get; set; }
    /// <summary>
    /// Defaults to 2 unless changed in the inspector.
    /// </summary>
    [Export] public int MaxDemoUpgrade { get; set; } = 2;
    [Export] public string Description { get; set; }
    [Export] public Color Color { get; set; }
    [Export] public double Value { get; set; }
    /// <summary>
    /// Only used by geometric upgrades as the per-purchase growth base; below 1 the value shrinks
    /// with each purchase.
    /// </summary>
    [Export] public double ValueMultiplierPerPurchase { get; set; }
    /// <summary>
    /// Names the stat this upgrade's calculated value applies to.
    /// </summary>
    [Export] public string StatId { get; set; }
    [Export] public double Price { get; set; }
    [Export] public double PriceIncreasePerPurchase { get; set; }
    /// <summary>
    /// Maximum number of purchases for this upgrade.
    /// </summary>
    [Export] public int TotalCanBePurchased { get; set; }
}
