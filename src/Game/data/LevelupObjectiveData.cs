/*
 * Objective that emits Completed, passing itself, once a checked level meets or passes
 * TriggerLevel.
 */
using Godot;

namespace Game.data
{
    public partial class LevelupObjectiveData : ObjectiveData
    {
        [Export] public int TriggerLevel { get; set; }

        public override void CheckIfAchievedOnStartup()
        {
        }

        public override void StartTracking()
        {
        }

        /// <summary>
        /// The comparison is inclusive: with TriggerLevel 5, a level of exactly 5 already emits
        /// Completed.
        /// </summary>
        private void CheckLevel(int Level)
        {
            if (Level >= TriggerLevel)
            {
                EmitSignal(SignalName.Completed, this);
            }
        }
    }
}
