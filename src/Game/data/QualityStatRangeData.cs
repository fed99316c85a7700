/*
 * Godot resource pairing a quality id with a quality stat id, giving the minimum and maximum value
 * for that pairing.
 */
using Godot;

namespace Game.data
{
    public partial class QualityStatRangeData : Resource
    {
        [Export]
        public string Id { get; set; }

        [Export]
        public string QualityId { get; set; }

        [Export]
        public string QualityStatId { get; set; }

        [Export]
        public double MinimumValue { get; set; }

        [Export]
        public double MaximumValue { get; set; }
    }
}
