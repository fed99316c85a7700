using Godot;
using Game.scenes.global;

namespace Game.data
{
    public partial class TutorialClickedOnAFrogObjectiveData: ObjectiveData
    {
        public override void CheckIfAchievedOnStartup() { /* No-op */ }
        public override void StartTracking()
        {
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;
            // The instance id keys this listener, so Ignore must pass the same key to remove it.
            GlobalEventManager.Listen("EAT_GOLDEN_FLY", GetInstanceId().ToString(), FroggyModeEntered);
        }

        private void FroggyModeEntered(IGameEvent obj)
        {
            // Stop listening before emitting, so a later golden fly cannot complete this goal
            // again.
            GlobalEventManager.Ignore("EAT_GOLDEN_FLY", GetInstanceId().ToString());
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = false;
            EmitSignal(SignalName.Completed, this);
        }
    }
}
