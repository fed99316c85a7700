/*
 * Achievement for unlocking the tank named TankId. It completes at once if the save data already
 * marks that tank unlocked, and otherwise waits for a TankPurchased event with a matching id.
 */
using Game.scenes.global;
using Godot;

namespace Game.data
{
    public partial class TankAchievementData : AchievementData
    {
        [Export] public string TankId;

        public override void Listen()
        {
            if (GlobalCurrentRunManager.SaveData.TanksUnlocked[TankId])
            {
                GlobalAchievementManager.CompleteAchievementById(Id);
                return;
            }

            GlobalCurrentRunManager.Instance.TankPurchased += TankPurchased;
        }

        private void TankPurchased(string tankId)
        {
            if(tankId == TankId)
            {
                // Detaching before completing means a later purchase of the same tank raises
                // nothing further here.
                GlobalCurrentRunManager.Instance.TankPurchased -= TankPurchased;
                GlobalAchievementManager.CompleteAchievementById(Id);
            }
        }
    }
}
