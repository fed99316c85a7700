/*
 * Godot resource holding one quality tier's exported settings: name, color, weight, sort order,
 * and multipliers for frog sell value and frog income.
 */
using Godot;

namespace Game.data
{
    public partial class QualityData : Resource
    {
        [Export]
        public string Id { get; set; }

        /// <summary>
        /// Starts as true unless the resource sets it otherwise.
        /// </summary>
        [Export]
        public bool Applyable { get; set; } = true;

        [Export]
        public string Name { get; set; }

        [Export]
        public int Weight { get; set; }

        [Export]
        public Color Color { get; set; }

        [Export]
        public float FrogSellValueMultiplier { get; set; }

        [Export]
        public float FrogIncomeMultiplier { get; set; }

        [Export]
        public int Order { get; set; }
    }
}
