using Godot;

namespace Game.data;

/// <summary>
/// Defines the base cost values for the flat upgrades. To actually purchase the upgrades there is <see cref="FlatUpgradeModule"/>
/// </summary>
public partial class FlatUpgradeData : UpgradeData
{
    /// <summary>
    /// Returns the flat <see cref="UpgradeData.Value"/>
    /// </summary>
    /// <returns></returns>
    public override double CalculateValue()
    {
        // Ignores how many times the upgrade was bought, so every purchase yields the same value.
        return Value;
    }
}
