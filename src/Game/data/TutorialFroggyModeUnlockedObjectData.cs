/*
 * Tutorial step that completes once both FIRST_FROG_GROWN and TUTORIAL_SPAWN_FLY are complete.
 * Startup tests both directly; tracking subscribes to the objective manager's ObjectiveComplete
 * event and rechecks both whenever either id completes, so they can finish in any order.
 */
using Godot;
using Game.scenes.global;

namespace Game.data
{
    public partial class TutorialFroggyModeUnlockedObjectData: ObjectiveData
    {
        public override void CheckIfAchievedOnStartup()
        {
            if (GlobalObjectiveManager.IsObjectiveComplete("FIRST_FROG_GROWN") && GlobalObjectiveManager.IsObjectiveComplete("TUTORIAL_SPAWN_FLY"))
            {
                UnlockedFroggyMode();
            }
        }
        public override void StartTracking()
        {
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;
            GlobalObjectiveManager.Instance.ObjectiveComplete += FirstGrownFrogCompleted;
        }
        
        private void FirstGrownFrogCompleted(string objectiveID)
        {
            // Completions of unrelated objectives return early without querying the manager.
            if(objectiveID != "FIRST_FROG_GROWN" && objectiveID != "TUTORIAL_SPAWN_FLY") return;
            
            if (GlobalObjectiveManager.IsObjectiveComplete("TUTORIAL_SPAWN_FLY") && GlobalObjectiveManager.IsObjectiveComplete("FIRST_FROG_GROWN"))
                UnlockedFroggyMode();
        }

        void UnlockedFroggyMode()
        {
            // Unsubscribing first keeps a later completion of either id from emitting Completed a
            // second time.
            GlobalObjectiveManager.Instance.ObjectiveComplete -= FirstGrownFrogCompleted;
            EmitSignal(SignalName.Completed, this);
        }
        
    }
}
