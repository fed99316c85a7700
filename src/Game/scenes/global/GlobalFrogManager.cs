using System.Linq;
using System.Collections.Generic;
using Godot;
using Game.data;
using Game.data.frogs;
using Game.scripts;
using Game.scenes.global;
using Game.scenes.global.ui.pop_ups.frogs;

namespace Game.scenes.@global;

public partial class GlobalFrogManager : Node
{
    public static GlobalFrogManager Instance = null;

    private static PackedScene FrogTimerScene =
        ResourceLoader.Load<PackedScene>("res://scenes/global/frog-timer/FrogTimer.tscn");

    private static PackedScene BreedingTimerScene =
        ResourceLoader.Load<PackedScene>("res://scenes/global/breeding-timer/BreedingTimer.tscn");

    public static List<FrogSaveData> PendingFrogs = new List<FrogSaveData>();

    public static Dictionary<string, FrogTimer> FrogTimers = new Dictionary<string, FrogTimer>();
    public static Dictionary<string, FrogCard> FrogCards = new Dictionary<string, FrogCard>();
    public static Dictionary<string, BreedingTimer> BreedingTimers = new Dictionary<string, BreedingTimer>();

    public static int CurrentTankFrogTotal { get; private set; }

    [Signal]
    public delegate void FrogAddedEventHandler(string frogId);

    [Signal]
    public delegate void FrogMovedEventHandler(string frogId);

    [Signal]
    public delegate void FrogRemovedEventHandler(string frogId);

    [Signal]
    public delegate void NewFrogTypeEventHandler(string frogId);

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated) Instance = this;
    }

    /// <summary>
    /// Calculates the current worlds total frogs
    /// </summary>
    public static void CalculateCurrentTankTotalFrogs()
    {
        // Counts only spawned frogs in the world currently viewed, so the total changes when the
        // viewed world changes, even if no frog was added or removed.
        CurrentTankFrogTotal =
            GlobalCurrentRunManager.SaveData.Frogs.FindAll(p => p.WorldId == GlobalCurrentRunManager.CurrentlyViewedWorld && !p.Pending)
                .Count;
    }

    /// <summary>
    /// Adds a New pending frog to the pending frogs list
    /// </summary>
    /// <param name="frogData"></param>
    /// <param name="packIdOverride"></param>
    /// <param name="rarityIdOverride"></param>
    /// <returns></returns>
    public static FrogSaveData AddPendingFrog(FrogData frogData, string packIdOverride = null,
        string rarityIdOverride = null, List<FrogSaveQuality> pendingQualities = null)
    {
        ShopFrogPackData packData = GlobalDataManager.GetFrogPackDataFromFrogData(frogData);
        string rarity = frogData.RarityId;
        // An override pack replaces the one derived from the frog data, so growth time, baby price
        // and later stat bonuses all come from the override pack.
        if (packIdOverride != null)
            packData = GlobalDataManager.ShopFrogPackDataRaw[packIdOverride];
        if (rarityIdOverride != null)
            rarity = rarityIdOverride;

        if (pendingQualities == null)
        {
            pendingQualities = new List<FrogSaveQuality>();
        }

        FrogSaveData frogSaveData = new FrogSaveData
        {
            Id = System.Guid.NewGuid().ToString(),
            FrogDataId = frogData.Id,
            WorldId = GlobalCurrentRunManager.CurrentlyViewedWorld,
            BornInWorldId = GlobalCurrentRunManager.CurrentlyViewedWorld,
            Pending = true,
            PackPurchasedFrom = packData.Id,
            RarityId = rarity,
            PendingQualities = pendingQualities
        };

        //Setup timer logic
        frogSaveData.TimeLeftUntilGrown = packData.GetGrowthTime(frogSaveData);

        // Calculate baby sell price
        frogSaveData.BabySellPrice = packData.GetBabyFrogPrice(frogSaveData);

        // The frog goes into the save list at once while still pending, so it is saved before it
        // spawns; IsPackOverAmount counts it through PendingFrogs until then.
        GlobalCurrentRunManager.SaveData.Frogs.Add(frogSaveData);

        PendingFrogs.Add(frogSaveData);
        GlobalCurrentRunManager.UI.AddPendingFrog(frogSaveData);
        return frogSaveData;
    }

    /// <summary>
    /// Adds a pending frog from a save
    /// </summary>
    /// <param name="saveData"></param>
    public static void AddPendingFrogFromSave(FrogSaveData saveData)
    {
        // Loaded pending frogs are already in the save list, so they are only queued and shown
        // here, not added again.
        PendingFrogs.Add(saveData);
        GlobalCurrentRunManager.UI.AddPendingFrog(saveData);
    }

    /// <summary>
    /// Creates a new frog card in the world for the player
    /// Starts the collection timer
    /// </summary>
    /// <param name="frogSaveData"></param>
    internal static void CreateNewFrog(FrogSaveData frogSaveData)
    {
        // Pending is cleared before the timer starts; a frog with no growth time left is expected
        // to complete at once.
        frogSaveData.Pending = false;
        InitializeTimerForFrog(frogSaveData);
        CalculateCurrentTankTotalFrogs();
        Instance.EmitSignal(SignalName.FrogAdded, frogSaveData.Id);
    }

    /// <summary>
    /// Moves a frog from a tank to another tank
    /// </summary>
    /// <param name="frogSaveData"></param>
    /// <param name="newTank"></param>
    public static void MoveFrog(FrogSaveData frogSaveData, TankData newTank)
    {
        // Destroy old Card And Remove From Frog Cards List
        FrogCards[frogSaveData.Id].QueueFree();
        FrogCards.Remove(frogSaveData.Id);

        // Remove frog gold per tick if frog is grown
        if (frogSaveData.TimeLeftUntilGrown <= 0) GlobalCurrentRunManager.RemoveFrogGoldOverTime(frogSaveData);

        // change frog tank id
        frogSaveData.WorldId = newTank.Id;

        //Adjust frogs gold rate
        if (frogSaveData.TimeLeftUntilGrown <= 0) GlobalCurrentRunManager.AddFrogGoldOverTime(frogSaveData);
        CalculateCurrentTankTotalFrogs();
        Instance.EmitSignal(SignalName.FrogMoved, frogSaveData.Id);
    }

    /// <summary>
    /// Sells the player's selected frog placed
    /// </summary>
    /// <param name="frogSaveData"></param>
    public static void SellFrog(FrogSaveData frogSaveData)
    {
        // Destroy old Card And Remove From Frog Cards List
        FrogCards[frogSaveData.Id].QueueFree();
        FrogCards.Remove(frogSaveData.Id);

        // Destroy old frogs timer
        if (FrogTimers.ContainsKey(frogSaveData.Id)) FrogTimers[frogSaveData.Id].Delete();

        //Calculate rates based on current tank!
        //Remove the frogs dead rates from total! If the frog was child mode we dont need to do this since the rate hasnt been applied yet!
        foreach (FrogSaveQuality frogSaveQuality in frogSaveData.Qualities)
        {
            // Only grown frogs have qualities, so a baby frog never reaches this subtraction;
            // entries without a type are skipped because they have no stat to look up.
            if (string.IsNullOrEmpty(frogSaveQuality.QualityType)) continue;
            if (GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].LocalToFrog) continue;
            GlobalCurrentRunManager.SaveData.Stats[GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId] -=
                frogSaveQuality.QualityValue;

            GlobalEventManager.Raise(
                GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId,
                new StatChangedEvent()
                {
                    NewValue = GlobalCurrentRunManager.SaveData
                        .Stats[GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId]
                });
        }

        // If this is a baby frog save the baby sell price! else save the normal sell price! and remove the frog outputing gold
        if (frogSaveData.TimeLeftUntilGrown > 0)
            GlobalCurrentRunManager.AddGoldAndExperience(frogSaveData.BabySellPrice);
        else
        {
            GlobalCurrentRunManager.RemoveFrogGoldOverTime(frogSaveData);
            GlobalCurrentRunManager.AddGoldAndExperience(frogSaveData.SellPrice);
            if (frogSaveData.SellPrice >= 250000)
                GlobalEventManager.Raise("FROG_SELL", new FrogSellEvent());
        }

        GlobalCurrentRunManager.SaveData.Frogs.Remove(frogSaveData);

        CalculateCurrentTankTotalFrogs();
        Instance.EmitSignal(SignalName.FrogRemoved, frogSaveData.Id);
        // The deleted timer leaves the map only now, since the removed frog's entity unhooks from it.
        FrogTimers.Remove(frogSaveData.Id);

        // Keeps the player from being stuck with no frogs and too little gold to buy one by
        // queuing a free frog.
        if (GlobalCurrentRunManager.SaveData.Frogs.Count == 0 &&
            GlobalCurrentRunManager.SaveData.CurrentGold < 10)
        {
            AddPendingFrog(GlobalDataManager.FrogDataRaw["TREE_FROG_1"]);
            GlobalPopupManager.DisplayFeedText("Safety frog added!");
        }
    }

    /// <summary>
    /// Returns true or false if player has any pending frogs 
    /// </summary>
    /// <returns></returns>
    public static bool HasPendingFrogs()
    {
        return PendingFrogs.Count > 0;
    }

    /// <summary>
    /// Gets the last fresh pending frog added to the pending list
    /// </summary>
    /// <returns></returns>
    internal static FrogSaveData GetPendingFrog()
    {
        // Returns null when nothing is pending, so callers must check HasPendingFrogs first.
        return PendingFrogs.LastOrDefault();
    }

    /// <summary>
    /// Spawns the players next pending frog
    /// </summary>
    /// <param name="frogSaveData"></param>
    internal static void SpawnPendingFrog(FrogSaveData frogSaveData)
    {
        CreateNewFrog(frogSaveData);
        // Removes the last entry, matching GetPendingFrog which hands out the last one; passing
        // any other frog would remove the wrong entry.
        PendingFrogs.RemoveAt(PendingFrogs.Count - 1);
        CalculateCurrentTankTotalFrogs();
    }

    /// <summary>
    /// Initializes the time for the frog
    /// </summary>
    /// <param name="frog"></param>
    public static void InitializeTimerForFrog(FrogSaveData frog)
    {
        FrogTimer frogTimerInstance = FrogTimerScene.Instantiate<FrogTimer>();
        // Dictionary.Add throws if the frog id already has a timer, so each frog must be
        // initialized only once.
        FrogTimers.Add(frog.Id, frogTimerInstance);

        Instance.GetNode("/root/Game/Info")
            .AddChild(frogTimerInstance);
        frogTimerInstance.TimeComplete += Instance.FrogTimerComplete;
        // Setup runs after the callback is attached so a timer that starts already finished, such
        // as a loaded save with zero time left, still reports completion.
        frogTimerInstance.SetupTimer(frog, frog.TimeLeftUntilGrown);
    }

    /// <summary>
    /// Initializes the timer for the breeding
    /// </summary>
    /// <param name="breedingSaveData"></param>
    public static void InitializeTimerForBreeding(BreedingSaveData breedingSaveData)
    {
        BreedingTimer breedingTimerInstance = BreedingTimerScene.Instantiate<BreedingTimer>();
        BreedingTimers.Add(breedingSaveData.Id, breedingTimerInstance);
        Instance.GetNode("/root/Game/Info")
            .AddChild(breedingTimerInstance);
        breedingTimerInstance.TimeComplete += Instance.BreedingTimerComplete;
        breedingTimerInstance.SetupTimer(breedingSaveData, breedingSaveData.TimeLeftUntilCompleted);
    }

    /// <summary>
    /// Make a frog adult and display that it has grown up! 
    /// </summary>
    /// <param name="frog"></param>
    public static void MakeFrogAdult(FrogSaveData frog)
    {
        // Calculate prestige frog stat inc
        double prestigeFrogStatInc = GlobalCurrentRunManager.SaveData.Stats["PRESTIGE"] *
                                     GlobalDataManager.SetupDataRaw.PrestigeFrogStatIncrease;

        // Calculate frog stat inc from frog data
        double frogStatInc = GlobalDataManager.ShopFrogPackDataRaw[frog.PackPurchasedFrom].FrogStatIncreasePercentage;

        // Calculate total frog stat inc
        frogStatInc += prestigeFrogStatInc;

        // Frog is now grown
        frog.TimeLeftUntilGrown = 0;

        List<FrogSaveQuality> newQualityList = new List<FrogSaveQuality>();
        // If frog has any pending qualities then we need to add all pending qualities discovered (breeding)
        if (frog.PendingQualities.Count > 0)
        {
            foreach (FrogSaveQuality pendingQuality in frog.PendingQualities)
            {
                FrogSaveQuality frogSaveQuality = new FrogSaveQuality
                {
                    //Copy over id first
                    QualityId = pendingQuality.QualityId,
                    QualityType = pendingQuality.QualityType
                };

                FrogQualityRole frogQualityRole = new FrogQualityRole
                {
                    QualityStatData = GlobalDataManager.QualityStatDataRaw[pendingQuality.QualityType],
                    Value =
                        GlobalDataManager.QualityStatHelper.GetValueByQualityIdAndQualityType(pendingQuality.QualityId,
                            pendingQuality.QualityType)
                };

                //Add additional value to frog quality based on frog stat increase
                double calculatedValue = frogQualityRole.Value * ((frogStatInc / 100.0) + 1.0);


                frogSaveQuality.QualityType = frogQualityRole.QualityStatData.Id;
                frogSaveQuality.QualityValue = calculatedValue;

                newQualityList.Add(frogSaveQuality);
            }
        }
        else // Generate default frog quality (new mechanics)
        {
            // Generate frog quality
            FrogSaveQuality frogSaveQuality = new FrogSaveQuality
            {
                // Generate Quality Id And Type
                QualityId = GlobalDataManager.QualityHelper.GetQuality().Id
            };

            // Generate base quality stat
            FrogQualityRole frogQualityRole =
                GlobalDataManager.QualityStatHelper.GetQualityRoleByQualityId(frogSaveQuality.QualityId);

            //Add additional value to frog quality based on frog stat increase
            double calculatedValue = frogQualityRole.Value * ((frogStatInc / 100.0) + 1.0);


            frogSaveQuality.QualityType = frogQualityRole.QualityStatData.Id;
            frogSaveQuality.QualityValue = calculatedValue;

            newQualityList.Add(frogSaveQuality);
        }

        // Add new qualities to frog save
        frog.Qualities.AddRange(newQualityList);

        // Generate sell price
        // Each frog has a local property to the stat "LOCAL_FROG_SELL_VALUE_STAT", this type of stat gets calculated
        // and placed onto the frogs sell price amount (adds additional %)

        //Local var for storing local frog sell value stat
        float localFrogSellValueStat = 1f;

        // Loops over all of frog.Qualities, not just the new list, so any qualities already on the
        // frog are added to the run stats again.
        foreach (FrogSaveQuality frogSaveQuality in frog.Qualities)
        {
            // Qualities local to the frog only affect this frog; all others add their value to a
            // run-wide stat that SellFrog subtracts again.
            if (!GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].LocalToFrog)
            {
                GlobalCurrentRunManager.SaveData.Stats[GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId] +=
                    frogSaveQuality.QualityValue;
                GlobalEventManager.Raise(
                    GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId,
                    new StatChangedEvent()
                    {
                        NewValue = GlobalCurrentRunManager.SaveData
                            .Stats[GlobalDataManager.QualityStatDataRaw[frogSaveQuality.QualityType].StatId]
                    });
            }

            if (frogSaveQuality.QualityType == "LOCAL_FROG_SELL_VALUE_STAT")
            {
                // Percent bonus becomes a multiplier, e.g. a value of 20 gives 1.2; if several
                // qualities have this type, the last one read wins, and with none the price
                // multiplier stays 1.
                localFrogSellValueStat = ((float)frogSaveQuality.QualityValue / 100f) + 1f;
            }
        }

        frog.SellPrice = GlobalDataManager.ShopFrogPackDataRaw[frog.PackPurchasedFrom].GetFrogPrice(frog) * localFrogSellValueStat;

        // Display Optional Feed Text
        // Discovered new frog check
        QualityData highestQuality = GlobalDataManager.GetHighestQualityByFrogSave(frog);
        // A frog type counts as undiscovered while its entry is null or empty; the entry then
        // holds the best quality id seen for that type, replaced only when a later frog's highest
        // quality has a greater Order.
        if (string.IsNullOrEmpty(GlobalCurrentRunManager.SaveData.DiscoveredFrogs[frog.FrogDataId]))
        {
            GlobalPopupManager.DisplayFeedText("Discovered new frog!");

            GlobalCurrentRunManager.UI.AddNewFrogFoundPopup(frog);

            GlobalCurrentRunManager.SaveData.DiscoveredFrogs[frog.FrogDataId] = highestQuality.Id;

            //Emit frog discovered signal 
            Instance.EmitSignal(SignalName.NewFrogType, frog.Id);
        }
        else if (GlobalDataManager.QualityDataRaw[highestQuality.Id].Order >
                 GlobalDataManager.QualityDataRaw[GlobalCurrentRunManager.SaveData.DiscoveredFrogs[frog.FrogDataId]].Order)
        {
            GlobalCurrentRunManager.SaveData.DiscoveredFrogs[frog.FrogDataId] = highestQuality.Id;
        }

        // Only frogs whose highest quality is EPIC or LEGENDARY add to this counter, and it counts
        // every such frog grown, not just new types.
        if (highestQuality.Id == "EPIC" || highestQuality.Id == "LEGENDARY")
            GlobalCurrentRunManager.SaveData.TotalEpicFrogsDiscovered += 1;

        // CurrentWorld may be null, for example when no world scene is loaded, so that
        // notification is skipped.
        GlobalCurrentRunManager.CurrentWorld?.FrogQualityAdded(frog);
        GlobalEventManager.Raise("FROG_GROWN", new FrogGrownEvent() { FrogSaveData = frog });
    }

    /// <summary>
    /// Callback for when the frogs timer completes
    /// </summary>
    /// <param name="frog"></param>
    async void FrogTimerComplete(FrogSaveData frog)
    {
        // Make the frog an adult and start its gold output
        MakeFrogAdult(frog);
        // Gold output starts only once the frog is an adult, matching the baby checks in MoveFrog
        // and SellFrog.
        GlobalCurrentRunManager.AddFrogGoldOverTime(frog);

        // Await process frame and remove the frog timer from the dictionary
        await ToSignal(GetTree(), "process_frame");
        FrogTimers.Remove(frog.Id);
    }

    async void BreedingTimerComplete(BreedingSaveData saveData)
    {
        // Await process frame and remove the breeding timer from the dictionary
        await ToSignal(GetTree(), "process_frame");
        BreedingTimers.Remove(saveData.Id);
    }

    /// <summary>
    /// Returns if player is over amount of frogs owned!
    /// Using this check before giving away a pending frog! 
    /// </summary>
    /// <returns></returns>
    internal static bool IsPackOverAmount()
    {
        // Pending frogs count against the cap as well, so buying stops once tank frogs plus queued
        // frogs reach MAX_FROGS.
        if (CurrentTankFrogTotal + PendingFrogs.Count >=
            GlobalCurrentRunManager.SaveData.Stats["MAX_FROGS"])
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Deletes all frog timers
    /// </summary>
    public static void DeleteFrogTimers()
    {
        foreach (var frog in FrogTimers)
        {
            frog.Value.Delete();
        }
        // The timers are told to delete first, then the map is cleared, so no old ids remain to
        // block new timers.
        FrogTimers.Clear();
    }
}
