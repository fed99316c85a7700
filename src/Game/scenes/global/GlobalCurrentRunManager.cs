/*
 * Holds the run-wide state as static fields on one node instance: the loaded save, the current
 * world, UI references and the frog under player control. Income is a per-minute CURRENT_INCOME
 * stat that frogs add to or subtract from, and _Process turns it into gold each frame. On load,
 * CatchupData advances growth and breeding times by the offline gap and pays offline earnings.
 * InitializeFrogs and InitializeBreeding then restart timers or register income for each saved
 * frog. Static helpers raise Godot signals through Instance, so Instance must be set before any of
 * them run.
 */
using Game.scenes.entities;
using Game.scenes.main.entities;
using Game.scenes.@global.ui;
using Game.scripts;
using Game.scripts.Save;
using Godot;
using System;
using System.Linq;
using static Game.scenes.main.entities.World;

namespace Game.scenes.@global;

public partial class GlobalCurrentRunManager : Node
{
    public static string CurrentlyViewedWorld;
    public static World CurrentWorld;
    public static GoldUI GoldUI;

    public static GlobalCurrentRunManager Instance;

    public static UI UI;
    public static FrogEntity CurrentControlledFrog;

    public static GameSaveData SaveData {  get; set; }
    public static SettingsSaveData SettingsSaveData { get; set; }

    public static double MoneyWhileAway;
    public static int FrogsGrownWhileAway;



    public static FrogSaveData CurrentlySelectedFrogToBreed;

    public override void _Notification(int what)
    {
        // Registering on scene instantiation sets Instance as soon as the node is created, before
        // _Ready; listeners are keyed by this node's instance id.
        if (what == NotificationSceneInstantiated)
        {
            
            Instance = this;
             
            GlobalEventManager.Listen("FROG_SELL_MULTI", GetInstanceId().ToString(), SellPriceChanged);
            GlobalEventManager.Listen("EAT_GOLDEN_FLY", GetInstanceId().ToString(), GoldenFlyEaten);
        }


    }

    private void GoldenFlyEaten(IGameEvent obj)
    {
        SaveData.GoldenFliesEaten++;
    }

    public override void _Ready()
    {




    }

    private static void LeveledUp(int Level)
    {
        GlobalPopupManager.DisplayFeedText($"You've reached level {Level}!");
    }


    public override void _Process(double delta)
    {
        base._Process(delta);

        // CURRENT_INCOME is per minute, so dividing by 60 and multiplying by delta gives this
        // frame's share, and FROG_INCOME adds a percent bonus: income 120, FROG_INCOME 50 and
        // delta 0.5 give 120/60*0.5*1.5 = 1.5 gold. No GoldChanged signal is emitted for this
        // gain.
        var add = SaveData.Stats["CURRENT_INCOME"] / 60 * delta * (1 + (SaveData.Stats["FROG_INCOME"] / 100));

        SaveData.CurrentGold += add;
    }

    /// <summary>
    /// Each saved frog takes exactly one branch: pending frogs are re-added as pending, growing
    /// frogs get a timer, and grown frogs add their income to CURRENT_INCOME. Every frog's breeding
    /// selection is cleared.
    /// </summary>
    public static void InitializeFrogs()
    {
        foreach (var frog in SaveData.Frogs)
        {
            if (frog.Pending)
            {
                GlobalFrogManager.AddPendingFrogFromSave(frog);
            }else if(frog.TimeLeftUntilGrown > 0)
            {
                GlobalFrogManager.InitializeTimerForFrog(frog);
            } else
            {
                AddFrogGoldOverTime(frog);
            }
            frog.SelectedForBreeding = false;

        }
    }
    public static void InitializeBreeding()
    {
        foreach (var breeding in SaveData.Breedings)
        {
            GlobalFrogManager.InitializeTimerForBreeding(breeding.Value);

        }
    }

    /// <summary>
    /// On FROG_SELL_MULTI, recomputes the baby and adult sell prices of every non-pending frog from
    /// the pack it was bought from.
    /// </summary>
    private void SellPriceChanged(IGameEvent obj)
    {
        foreach (var frog in SaveData.Frogs)
        {
            if(!frog.Pending)
            {
                frog.BabySellPrice = GlobalDataManager.ShopFrogPackDataRaw[frog.PackPurchasedFrom].GetBabyFrogPrice(frog);
                frog.SellPrice = GlobalDataManager.ShopFrogPackDataRaw[frog.PackPurchasedFrom].GetFrogPrice(frog);
            }
        }

    }

    /// <summary>
    /// Adding and removing use the same computation, so they cancel exactly only if the frog's
    /// pack, rarity, data and qualities are unchanged in between.
    /// </summary>
    public static void AddFrogGoldOverTime(FrogSaveData frog)
    {
        SaveData.Stats["CURRENT_INCOME"] += GetIncomeOverTime(frog);
    }

    public static void RemoveFrogGoldOverTime(FrogSaveData frog)
    {
        SaveData.Stats["CURRENT_INCOME"] -= GetIncomeOverTime(frog);
    }


 

    /// <summary>
    /// Per-minute income is pack starting income times rarity multiplier times the frog data's
    /// offset multiplier times the highest quality's multiplier. Each LOCAL_FROG_INCOME_VALUE_STAT
    /// quality then scales it by 1 + value/100: 10*2*1*1.5 = 30, and a quality of 20 makes it 36.
    /// </summary>
    public static double GetIncomeOverTime(FrogSaveData frog)
    {

        var toAdd = (GlobalDataManager.ShopFrogPackDataRaw[frog.PackPurchasedFrom].StartingFrogIncome) * GlobalDataManager.GetRarityByFrogSave(frog).FrogIncomeMultiplier * GlobalDataManager.GetFrogDataFromFrogSave(frog).IncomeOffsetMultiplier;

        var qualityHighest = GlobalDataManager.GetHighestQualityByFrogSave(frog).FrogIncomeMultiplier;
        toAdd = toAdd * qualityHighest;
        foreach (var qualitySave in frog.Qualities)
        {
            if(qualitySave.QualityType == "LOCAL_FROG_INCOME_VALUE_STAT")
            {
                toAdd = toAdd * ((((float)qualitySave.QualityValue / 100)) + 1);
            }
        }


        return toAdd;
    }

    public static bool MakePurchase(double price, bool checkForSafetyFrog)
    {
        // On failure nothing changes and false is returned.
        if (ZallaRo.GlobalDoubleFormatter.IsNumberGreaterOrEqual(SaveData.CurrentGold, price))
        {
            SaveData.CurrentGold -= price;
            if(SaveData.CurrentGold < 0)
            {
                SaveData.CurrentGold = 0;
            }
            // GoldChanged carries the negative price, so listeners see a spend.
            Instance.EmitSignal(SignalName.GoldChanged, -price);

            if(checkForSafetyFrog)
            {
                // A safety frog is granted only when the player owns no frogs and has less than 10
                // gold after paying.
                if (SaveData.Frogs.Count == 0 && SaveData.CurrentGold < 10)
                {
                    GlobalFrogManager.AddPendingFrog(GlobalDataManager.FrogDataRaw["TREE_FROG_1"], null, null, null);
                    GlobalPopupManager.DisplayFeedText("Safety frog added!");
                }
            }
            return true;
        } else
        {
            return false;
        }
    }

    /// <summary>
    /// Adds gold and emits GoldChanged with the positive amount. Despite the name, no experience is
    /// changed here.
    /// </summary>
    public static void AddGoldAndExperience(double amount)
    {

        SaveData.CurrentGold += amount;

        Instance.EmitSignal(SignalName.GoldChanged, amount);


    }


    public static void CatchupData()
    {

        //time in seconds  e.i 50
        var secondsPassed = (int)Time.GetUnixTimeFromSystem() - SaveData.UnixSaveTime;

        // Gaps under 5 seconds are ignored, and longer gaps are capped at 43200 seconds.
        if (secondsPassed < 5)
        {
            return;
        }
        GD.Print("seconds passed " + secondsPassed);
        int maxSeconds = 12 * 60 * 60; // 12 hours
        if (secondsPassed > maxSeconds) secondsPassed = maxSeconds;

        double totalEarned = 0;
        int totalFrogsGrown = 0;

        // STEP 1 - Determine what time remaining has passed and give gold of the frog for that time
        var frogsStillGrowing = (from p in SaveData.Frogs where p.TimeLeftUntilGrown >= 0 && p.Qualities.Count == 0 select p);
        // A frog with no time left and no qualities falls in the growing set. One with qualities
        // and no time left falls in the finished set. The first query is evaluated lazily in its
        // loop, and the second is copied with ToList.
        var frogsFinishedGrowing = (from p in SaveData.Frogs where p.TimeLeftUntilGrown <= 0 && p.Qualities.Count > 0 select p).ToList();


        // !!! DO NOT REMOVE FROGS SINCE IT WILL MESS UP THE FOREACH
        foreach (var frog in frogsStillGrowing)
        {

            if (frog.Pending == false)
            {
                // With 300 seconds left and 500 passed, newTimeLeft is -200. The frog becomes an
                // adult and earns income/60 per second for the 200 seconds since it grew.
                var newTimeLeft = frog.TimeLeftUntilGrown - secondsPassed;
                if (newTimeLeft <= 0)
                {
                    totalFrogsGrown++;
                    //grown the frog, give it some money
                    GlobalFrogManager.MakeFrogAdult(frog);

                    //gives gold for 1 grow time since this should be the same and frog is destroyed
                    totalEarned += GetIncomeOverTime(frog) / 60 * Math.Abs(newTimeLeft);

                }
                else
                {
                    //stil growing, lets set the new time
                    frog.TimeLeftUntilGrown = newTimeLeft;
                }
            }

        }
        // STEP 1.5 breeding
        foreach (var breeding in SaveData.Breedings)
        {
            var newTimeLeft = breeding.Value.TimeLeftUntilCompleted - secondsPassed;
            // A breeding that would have finished is left with 1 second instead of a zero or
            // negative time.
            if (newTimeLeft <= 0)
            {
                //make it complete in one second
                newTimeLeft = 1;
            }
            breeding.Value.TimeLeftUntilCompleted = newTimeLeft;
        }





        // STEP 2 - Give all grown frogs gold for the time
        foreach (var frog in frogsFinishedGrowing)
        {

            // Grown frogs earn income/60 for each offline second: 30 per minute over 600 seconds
            // gives 300.
            totalEarned += GetIncomeOverTime(frog) / 60 * secondsPassed;

            var qualitySave = frog.Qualities.FirstOrDefault();
            // A first quality with no type is filled in from its QualityId's role. If the stat is
            // not local to the frog, its value is added to the global Stats and announced with a
            // StatChangedEvent keyed by the stat id.
            if (qualitySave == null || string.IsNullOrEmpty(qualitySave.QualityType))
            {
                GD.Print("frog found with no quality");
                GD.Print(qualitySave.QualityId);
                var qualityRole = GlobalDataManager.QualityStatHelper.GetQualityRoleByQualityId(qualitySave.QualityId);
                qualitySave.QualityType = qualityRole.QualityStatData.Id;
                qualitySave.QualityValue = qualityRole.Value;

                if (!qualityRole.QualityStatData.LocalToFrog)
                {
                    SaveData.Stats[qualityRole.QualityStatData.StatId] += qualityRole.Value;

                    GlobalEventManager.Raise(qualityRole.QualityStatData.StatId, new StatChangedEvent { NewValue = SaveData.Stats[qualityRole.QualityStatData.StatId] });

                }

            }

        }


        // STEP 3 - Add total earnings and give gold to player

        GD.Print("total money earned while away " + totalEarned);
        GD.Print("total frogs grown while away " + totalFrogsGrown);
        // GoldChanged fires once with the whole offline total, and the totals stay in the static
        // fields.
        AddGoldAndExperience(totalEarned);
        FrogsGrownWhileAway = totalFrogsGrown;
        MoneyWhileAway = totalEarned;







    }

    /// <summary>
    /// The camera follows the frog up close, the UI buttons hide and FroggyModeStarted fires.
    /// ReleaseControlOfFrog undoes these steps and emits FroggyModeEnded.
    /// </summary>
    public static void StartControlOfFrog(FrogEntity frog)
    {
        CurrentControlledFrog = frog;
        CurrentWorld.CameraControl.SetNodeToFollow(frog);
        CurrentWorld.CameraControl.SetZoomLevelClose();

        UI.HideButtons();

        GlobalSoundManager.PlayClickedFrog();
        GlobalPopupManager.DisplayFroggyMode(frog.FrogSaveData);


        Instance.EmitSignal(SignalName.FroggyModeStarted);

    }

    public static void ReleaseControlOfFrog()
    {
        CurrentControlledFrog = null;
        CurrentWorld.CameraControl.SetNodeToFollow(null);
        CurrentWorld.CameraControl.SetZoomLevelNormal();

        UI.ShowButtons();

        Instance.EmitSignal(SignalName.FroggyModeEnded);
    }

    /// <summary>
    /// These wrappers let static callers raise the instance's signals.
    /// </summary>
    public static void PurchasedTank(string tankId)
    {
        Instance.EmitSignal(SignalName.TankPurchased, tankId);

    }

    public static void PurchasedUpgrade(string upgradeId)
    {
        Instance.EmitSignal(SignalName.UpgradePurchased, upgradeId);

    }

    public static void BreedingJustStarted(string breedingId)
    {
        Instance.EmitSignal(SignalName.BreedingStarted, breedingId);

    }

    public static void EmitBreedingCompleted(string breedingId)
    {
        Instance.EmitSignal(SignalName.BreedingCompleted, breedingId);

    }

    /// <summary>
    /// Godot's C# source generator makes each EventHandler delegate a signal named without that
    /// suffix, which is the name SignalName holds.
    /// </summary>
    [Signal] public delegate void GoldChangedEventHandler(double amount);
    [Signal] public delegate void FroggyModeStartedEventHandler();
    [Signal] public delegate void FroggyModeEndedEventHandler();
    [Signal] public delegate void TankPurchasedEventHandler(string tankId);
    [Signal] public delegate void UpgradePurchasedEventHandler(string upgradeId);
    [Signal] public delegate void BreedingStartedEventHandler(string breedingId);
    [Signal] public delegate void BreedingCompletedEventHandler(string breedingId);
}
