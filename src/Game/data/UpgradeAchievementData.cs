/*
 * Achievement that completes once UpgradeId has been bought TimesPurchased times. It checks the
 * saved count first and otherwise listens to UpgradePurchased, rechecking the count whenever this
 * upgrade is bought.
 */
using Game.scenes.global;
using Godot;

namespace Game.data
{
    public partial class UpgradeAchievementData : AchievementData
    {
        [Export] public string UpgradeId { get; set; }
        [Export] public int TimesPurchased { get; set; }

        public override void Listen()
        {
            // The check is inclusive, so a save already at or past the target completes without
            // subscribing.
            if (GlobalCurrentRunManager.SaveData.Upgrades[UpgradeId] >= TimesPurchased)
            {
                GlobalAchievementManager.CompleteAchievementById(Id);
                return;
            }

            GlobalCurrentRunManager.Instance.UpgradePurchased += UpgradePurchased;
        }

        private void UpgradePurchased(string upgradeId)
        {
            // Both conditions must hold: with TimesPurchased 3, an event for this upgrade while
            // the saved count reads 2 keeps listening, and one arriving at count 3 completes it.
            if (upgradeId == UpgradeId &&
                GlobalCurrentRunManager.SaveData.Upgrades[UpgradeId] >= TimesPurchased)
            {
                GlobalCurrentRunManager.Instance.UpgradePurchased -= UpgradePurchased;
                GlobalAchievementManager.CompleteAchievementById(Id);
            }
        }
    }
}
