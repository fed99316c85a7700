/*
 * Abstract Godot resource for one objective: exported id, display texts, demo flags and a required
 * objective id, plus a Completed signal that each subclass emits when its goal is met.
 */
using Godot;

namespace Game.data
{
    public abstract partial class ObjectiveData: Resource
    {
        [Export] public string Id { get; set; }
        [Export] public bool IsTutorial { get; set; }
        [Export] public string Name { get; set; }
        [Export] public string ObjectiveTitlePopupText { get; set; }
        [Export] public string ObjectivePopupText { get; set; }
        [Export] public bool EnabledForDemo { get; set; }
        [Export] public bool IsDemoOnly { get; set; }
        [Export] public string RequiredObjective { get; set; }
        [Signal] public delegate void CompletedEventHandler(ObjectiveData objective);
        public abstract void StartTracking();
        /// <summary>
        /// A subclass can use this to complete at once from saved state, or leave it as a no-op.
        /// </summary>
        public abstract void CheckIfAchievedOnStartup();
    }
}
