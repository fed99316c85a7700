/*
 * Achievement that completes when a saved stat reaches StatAmount. Listen first checks the saved
 * value and completes at once if it is already met. Otherwise it subscribes to events named by
 * StatId, keyed by this instance's id, and rechecks the saved value on each event.
 */
using Game.scenes.global;
using Godot;

namespace Game.data
{
    public partial class StatAchievementData : AchievementData
    {
        [Export] public string StatId { get; set; }
        [Export] public double StatAmount { get; set; }

        public override void Listen()
        {
            if (GlobalCurrentRunManager.SaveData.Stats[StatId] >= StatAmount)
            {
                GlobalAchievementManager.CompleteAchievementById(Id);
                return;
            }

            GlobalEventManager.Listen(StatId, GetInstanceId().ToString(), StatChanged);
        }

        private void StatChanged(IGameEvent gameEvent)
        {
            if (GlobalCurrentRunManager.SaveData.Stats[StatId] >= StatAmount)
            {
                // Unsubscribing with the same key used in Listen stops later stat events from
                // completing it again.
                GlobalEventManager.Ignore(StatId, GetInstanceId().ToString());
                GlobalAchievementManager.CompleteAchievementById(Id);
            }
        }
    }
}
