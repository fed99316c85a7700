using Godot;

namespace Game.data.frog_config
{
    /// <summary>
    /// How a frog is shaped at one stage of growth: its collision, tongue and texture offsets and
    /// scale.
    /// </summary>
    public partial class FrogConfigData : Resource
    {
        /// <summary>
        /// A scene whose root is a CollisionShape2D.
        /// </summary>
        [Export] public PackedScene CollisionComponent { get; set; }
        [Export] public Vector2 TongueOffset { get; set; }
        [Export] public Vector2 TextureOffset { get; set; }
        [Export] public Vector2 Scale { get; set; } = Vector2.One;
    }
}
