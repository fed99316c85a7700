using Game.data.frog_config;
using Godot;

namespace Game.data.frogs
{
    /// <summary>
    /// One kind of frog: its pack, rarity, look, sounds, and the offsets applied to its pack's
    /// growth time, price and income.
    /// </summary>
    public partial class FrogData : Resource
    {
        [Export] public string Id { get; set; }
        [Export] public string Name { get; set; }
        [Export] public string RarityId { get; set; }
        [Export] public string ShopPackDataId { get; set; }
        /// <summary>
        /// 0 uses the rarity's drop weight.
        /// </summary>
        [Export] public int ShopDropWeightOverride { get; set; }
        [Export] public double GrowthTimeOffsetMultiplier { get; set; } = 1;
        [Export] public double PriceOffsetMultiplier { get; set; } = 1;
        [Export] public double IncomeOffsetMultiplier { get; set; } = 1;
        [Export] public float JumpStrength { get; set; }
        [Export] public Texture2D FrogTexture { get; set; }
        [Export] public Color TongueColor { get; set; }
        [Export] public CroakData AdultCroakData { get; set; }
        [Export] public CroakData BabyCroakData { get; set; }
        /// <summary>
        /// Used once the frog has grown; BabyConfig while it is still growing.
        /// </summary>
        [Export] public FrogConfigData AdultConfig { get; set; }
        [Export] public FrogConfigData BabyConfig { get; set; }
    }
}
