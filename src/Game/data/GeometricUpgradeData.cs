using Game.scenes.global;
using Godot;
using System;

namespace Game.data;

/// <summary>
/// Defines the base cost values for the geometric upgrades. To actually purchase the upgrades there is <see cref="FlatUpgradeModule"/>
/// </summary>
public partial class GeometricUpgradeData : UpgradeData
{
    /// <summary>
    /// Applies the <see cref="UpgradeData.Value"/> multiplied by the <see cref="UpgradeData.ValueMultiplierPerPurchase"/>^(total upgrades purchased)
    /// </summary>
    /// <returns></returns>
    public override double CalculateValue()
    {
        // Throws KeyNotFoundException if this upgrade's Id has no entry in the save data's upgrade
        // counts, so every geometric upgrade needs one.
        var upgradeCount = GlobalCurrentRunManager.SaveData.Upgrades[Id];
        // Grows with each purchase, e.g. Value 2 with multiplier 1.5 after 2 purchases gives 2 *
        // 1.5^2 = 4.5; a multiplier of 1 keeps it flat.
        return Value * Math.Pow(ValueMultiplierPerPurchase, upgradeCount);
    }
}
