/*
 * Tutorial step that completes when the pending-frog view is opened. StartTracking shows the
 * objective display and the shop popup's back-button arrow, then listens for the event; the
 * handler stops listening, hides the arrow and emits Completed.
 */
using Godot;
using Game.scenes.global;

namespace Game.data
{
    public partial class TutorialClickPendingFrogObjectiveData: ObjectiveData
    {
        public override void CheckIfAchievedOnStartup() { /* No-op */ }
        public override void StartTracking()
        {
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;
            // The instance id string is the listener key, and Ignore must pass the same key to
            // drop only this subscription.
            GlobalEventManager.Listen("PENDING_FROG_OPENED", GetInstanceId().ToString(), PendingFrogOpened);
            GlobalPopupManager.ShopPopup.TutorialBackButtonArrow.Visible = true;
        }

        private void PendingFrogOpened(IGameEvent obj)
        {
            GlobalEventManager.Ignore("PENDING_FROG_OPENED", GetInstanceId().ToString());
            GlobalPopupManager.ShopPopup.TutorialBackButtonArrow.Visible = false;
            EmitSignal(SignalName.Completed, this);
        }
    }
}
