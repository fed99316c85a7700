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
            GlobalEventManager.Listen("ENTERED_FROGGY_MODE", GetInstanceId().ToString(), FroggyModeEntered);
        }

        private void FroggyModeEntered(IGameEvent obj)
        {
            // Stop listening before emitting, so a later entry into froggy mode cannot complete this goal
            // again.
            GlobalEventManager.Ignore("ENTERED_FROGGY_MODE", GetInstanceId().ToString());
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = false;
            EmitSignal(SignalName.Completed, this);
        }
    }
}
