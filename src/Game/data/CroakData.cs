/*
 * Data resource describing one croak voice: an id, a pitch multiplier defaulting to 1, and the
 * audio player scenes for croaking and jumping.
 */
using Godot;

namespace Game.data
{
    public partial class CroakData : Resource
    {
        [Export] public string Id { get; set; }
        [Export] public float PitchScale { get; set; } = 1;
        [Export] public PackedScene CroakAudioPlayer { get; set; }
        [Export] public PackedScene JumpAudioPlayer { get; set; }
    }
}
