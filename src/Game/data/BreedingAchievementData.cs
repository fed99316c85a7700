/*
 * Completes an achievement once the saved count of bred frogs reaches FrogsBreed. It checks this
 * at once, and otherwise subscribes to frog-breed events until the threshold is met.
 */
using Godot;
using Game.scenes.global;

#nullable enable

namespace Game.data;

public partial class BreedingAchievementData : AchievementData
{
    [Export]
    public int FrogsBreed { get; set; }

    public override void Listen()
    {
        if (GlobalCurrentRunManager.SaveData.TotalFrogsBreed >= FrogsBreed) // no need to listen, achievement is already unlocked
        {
            GlobalAchievementManager.CompleteAchievementById(Id);
            return;
        }
        
        // The instance id string is the subscription key, so the Ignore call in FrogHasBreed must
        // pass this same key.
        GlobalEventManager.Listen("FROG_BREED", GetInstanceId().ToString(), FrogHasBreed);
    }

    private void FrogHasBreed(IGameEvent gameEvent)
    {
        if (gameEvent is FrogBreedEvent && GlobalCurrentRunManager.SaveData.TotalFrogsBreed >= FrogsBreed)
        {
            GlobalAchievementManager.CompleteAchievementById(Id);
            GlobalEventManager.Ignore("FROG_BREED", GetInstanceId().ToString());
        }
    }
}
