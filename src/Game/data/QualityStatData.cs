/*
 * Godot resource describing one quality stat: its id, name and target stat id, plus flags marking
 * it frog-local, a currency or a percent.
 */
using Godot;

namespace Game.data
{
    public partial class QualityStatData : Resource
    {
        [Export]
        public string Id { get; set; }

        [Export]
        public string Name { get; set; }

        [Export]
        public bool LocalToFrog { get; set; }

        [Export]
        public string StatId { get; set; }

        [Export]
        public bool IsCurrency { get; set; }

        [Export]
        public bool IsPercent { get; set; }
    }
}
