/*
 * Tutorial step that completes once any frog has grown. At startup it completes at once if the
 * saved discovered-frogs map holds any non-null value; otherwise StartTracking waits for
 * FROG_GROWN. Both routes end in one method that stops listening and emits Completed.
 */
using System.Linq;
using Godot;
using Game.scenes.global;

namespace Game.data
{
    public partial class TutorialFrogGrownObjectiveData: ObjectiveData
    {
        public override void CheckIfAchievedOnStartup()
        {
            var atleastOneFrogComplete = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.ToList().Any(p => p != null);
            if (atleastOneFrogComplete)
            {
                FullGrownFrogComplete();
            }
        }
        public override void StartTracking()
        {
            GlobalCurrentRunManager.UI.ObjectiveDisplay.Visible = true;
            GlobalEventManager.Listen("FROG_GROWN", GetInstanceId().ToString(), EventCallBack);
        }

        void EventCallBack(IGameEvent obj)
        {
            FullGrownFrogComplete();
        }

        void FullGrownFrogComplete()
        {
            // Startup uses this same path, so Ignore runs whether or not StartTracking subscribed.
            GlobalEventManager.Ignore("FROG_GROWN", GetInstanceId().ToString());
            EmitSignal(SignalName.Completed, this);
        }
    }
}
