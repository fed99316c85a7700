/*
 * A singleton Godot node that builds the game's popup scenes, places them under one CanvasLayer
 * and tracks whether any popup is open. Static methods instantiate a packed scene, set its inputs,
 * subscribe PopupClosed to its Closed event and add it to PopupUI. The shop, stats, current-frogs
 * and breeding popups are made hidden ahead of time by Load methods and shown later by Display
 * methods that call StartDisplay on them. PopupClosed clears CurrentlyHasPopup and emits
 * ClosedPopups, except when the frog list was opened for breeding. Instance and PopupUI are set
 * when the node enters the tree, and every static method depends on that having happened.
 */
using Godot;
using Game.data;
using Game.scenes.@global.ui;
using Game.scenes.@global.ui.pop_ups;
using Game.scenes.@global.ui.pop_ups.froggy_mode;
using Game.scenes.@global.ui.objective;
using Game.scenes.@global.ui.new_frog;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.@global;

public partial class GlobalPopupManager : Node
{
    /// <summary>
    /// Every static method dereferences this, so a call made before the node enters the tree throws
    /// a NullReferenceException.
    /// </summary>
    public static GlobalPopupManager Instance;

    /// <summary>
    /// Field initializers load each scene when the node object is constructed, before it enters the
    /// tree.
    /// </summary>
    private PackedScene CurrentFrogsScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/CurrentFrogsPopup.tscn");
    private PackedScene BreedingScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/breeding/BreedingPopup.tscn");
    private PackedScene OptionsScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/OptionsPopup.tscn");
    private PackedScene ShopScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/ShopPopup.tscn");
    private PackedScene SwitchTankScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/switch-tank/SwitchTankPopup.tscn");
    private PackedScene StatsScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/StatsPopup.tscn");
    private PackedScene StatValueScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/stat-values/StatValuePopup.tscn");
    private PackedScene PendingFrogsScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/pending-frogs/PendingFrogsPopup.tscn");
    private PackedScene GoldAdjustmentScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/GoldAdjustmentPopup.tscn");
    private PackedScene CatchupScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/CatchupPopup.tscn");
    private PackedScene AchievementsScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/achievements/AchievementsPopup.tscn");
    private PackedScene FroggyModeScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/froggy-mode/FroggyModePopup.tscn");
    private PackedScene FeedTextScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/FeedText.tscn");
    private PackedScene ObjectivePopupScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/objective/ObjectivePopup.tscn");
    private PackedScene NewFrogPopupScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/new-frog/NewFrogPopup.tscn");
    
    /// <summary>
    /// WireNodes fills this from the absolute path. Every popup except feed text and gold effects
    /// is parented here.
    /// </summary>
    [Node("/root/Game/UI/PopupUI")] private CanvasLayer PopupUI;

    static public FrogSaveData SelectedFrogToControl { get; set; }
    /// <summary>
    /// Each Display method except DisplayCurrentTankFrogsForBreeding sets this to true, and only
    /// PopupClosed sets it back to false.
    /// </summary>
    static public bool CurrentlyHasPopup;
    /// <summary>
    /// These hold the hidden instances made by the Load methods. Their Display methods call
    /// StartDisplay on them, so the matching Load must run first or that call hits null.
    /// </summary>
    static public CurrentFrogsPopup CurrentFrogsPopup;
    static public BreedingPopup BreedingPopup;
    static public ShopPopup ShopPopup;
    static public StatsPopup StatsPopup;
    /// <summary>
    /// Marks the frog list as opened from breeding, so closing it does not end the popup state.
    /// </summary>
    static public bool FrogsDisplayedForBreeding;
    
    [Signal]
    public delegate void ClosedPopupsEventHandler();
    
    /// <summary>
    /// Handling NotificationEnterTree sets Instance and PopupUI earlier than _Ready would, because
    /// a node's children become ready before the node itself does.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationEnterTree)
        {
            this.WireNodes();
            Instance = this;
        }
    }

    static private void PopupClosed()
    {

        // For example, the breeding popup is open and CurrentlyHasPopup is true, then
        // DisplayCurrentTankFrogsForBreeding shows the frog list. Closing the list resets the flag
        // and returns here, so CurrentlyHasPopup stays true and no signal fires until the breeding
        // popup closes.
        if (FrogsDisplayedForBreeding)
        {
            FrogsDisplayedForBreeding = false;
            return;
        }
        
        CurrentlyHasPopup = false;
        
        // This method is static, so it reaches the node's signal through Instance.
        Instance.EmitSignal(SignalName.ClosedPopups);
    }
    
    static public void DisplayOptions(bool isStart)
    {
        CurrentlyHasPopup = true;
        var optionsPopup = Instance.OptionsScene.Instantiate<OptionsPopup>();
        // Inputs are assigned before AddChild, so they are already in place when the popup enters
        // the tree.
        optionsPopup.IsStart = isStart;
        optionsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(optionsPopup);
    }

    static public void DisplayCatchup(double moneyEarned, int frogsGrown)
    {
        CurrentlyHasPopup = true;
        var catchupPopup = Instance.CatchupScene.Instantiate<CatchupPopup>(PackedScene.GenEditState.Disabled);
        catchupPopup.GrownFrogs = frogsGrown;
        catchupPopup.MoneyEarned = moneyEarned;
        catchupPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(catchupPopup);
    }
    
    static public void LoadShopPopup()
    {
        // Each Load method replaces any earlier instance: it tears down the old one, then adds a
        // hidden one that has PopupClosed already subscribed.
        if (ShopPopup != null)
        {
            ShopPopup.DestroyAndClear();
            ShopPopup = null;
        }
        
        ShopPopup = Instance.ShopScene.Instantiate<ShopPopup>();
        ShopPopup.Visible = false;
        ShopPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(ShopPopup);
    }
    
    /// <summary>
    /// Only reveals the instance created by LoadShopPopup and does not instantiate a new one.
    /// </summary>
    static public void DisplayShop()
    {
        CurrentlyHasPopup = true;
        ShopPopup.StartDisplay();
    }
    
    static public void DisplayAchievements()
    {
        CurrentlyHasPopup = true;
        var achievementsPopup = Instance.AchievementsScene.Instantiate<AchievementsPopup>();
        achievementsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(achievementsPopup);
    }
    
    static public void LoadCroakpediaPopup()
    {
        if (StatsPopup != null)
        {
            StatsPopup.DestroyAndClear();
            StatsPopup = null;
        }
        
        StatsPopup = Instance.StatsScene.Instantiate<StatsPopup>();
        StatsPopup.Visible = false;
        StatsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(StatsPopup);
    }
    
    static public void DisplayCroakpedia()
    {
        CurrentlyHasPopup = true;
        StatsPopup.StartDisplay();
    }
    
    static public void DisplayStats()
    {
        CurrentlyHasPopup = true;
        var statsPopup = Instance.StatValueScene.Instantiate<StatValuePopup>();
        statsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(statsPopup);
    }

    static public void DisplaySwitchTanks()
    {
        CurrentlyHasPopup = true;
        var switchTankPopup = Instance.SwitchTankScene.Instantiate<SwitchTankPopup>();
        switchTankPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(switchTankPopup);
    }
    
    static public void DisplayPendingFrogs()
    {
        CurrentlyHasPopup = true;
        var pendingFrogsPopup = Instance.PendingFrogsScene.Instantiate<PendingFrogsPopup>();
        pendingFrogsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(pendingFrogsPopup);
    }
    
    static public void LoadCurrentFrogsPopup()
    {
        if (CurrentFrogsPopup != null)
        {
            CurrentFrogsPopup.DestroyAndClear();
            CurrentFrogsPopup = null;
        }
        
        CurrentFrogsPopup = Instance.CurrentFrogsScene.Instantiate<CurrentFrogsPopup>();
        CurrentFrogsPopup.Visible = false;
        CurrentFrogsPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(CurrentFrogsPopup);
    }
    
    static public void DisplayCurrentTankFrogs()
    {
        CurrentlyHasPopup = true;
        CurrentFrogsPopup.StartDisplay(false);
    }

    /// <summary>
    /// This does not set CurrentlyHasPopup. FrogsDisplayedForBreeding is set before StartDisplay so
    /// that closing the list leaves the enclosing popup state unchanged.
    /// </summary>
    static public void DisplayCurrentTankFrogsForBreeding()
    {
        FrogsDisplayedForBreeding = true;
        CurrentFrogsPopup.StartDisplay(true);
    }
    
    static public void LoadBreedingPopup()
    {
        if (BreedingPopup != null)
        {
            BreedingPopup.DestroyAndClear();
            BreedingPopup = null;
        }
        
        BreedingPopup = Instance.BreedingScene.Instantiate<BreedingPopup>();
        BreedingPopup.Visible = false;
        BreedingPopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(BreedingPopup);
    }

    static public void DisplayBreeding()
    {
        CurrentlyHasPopup = true;
        BreedingPopup.StartDisplay();
    }

    /// <summary>
    /// Feed text is not treated as a popup: it never touches CurrentlyHasPopup, has no Closed
    /// subscription, and goes under the run UI's FeedTextHolder.
    /// </summary>
    static public void DisplayFeedText(string text)
    {
        var feedText = Instance.FeedTextScene.Instantiate<FeedText>(PackedScene.GenEditState.Disabled);
        feedText.Text = text;
        GlobalCurrentRunManager.UI.FeedTextHolder.AddChild(feedText);
    }
    
    static public void CreateGoldAdjustmentEffect(double amount)
    {
        // A zero amount shows no effect. A non-zero amount, such as 250, shows "$" followed by
        // GlobalDoubleFormatter's rendering of 250.
        if (amount == 0)
        {
            return;
        }
        
        var goldAdjustmentPopup = Instance.GoldAdjustmentScene.Instantiate<GoldAdjustmentPopup>();
        goldAdjustmentPopup.Text.Text = "$"+GlobalDoubleFormatter.DisplayFormat(amount);
        // The effect is attached to the gold UI's holder rather than PopupUI, and it does not
        // count as an open popup.
        GlobalCurrentRunManager.GoldUI.GoldHolder.AddChild(goldAdjustmentPopup);
    }

    static public void DisplayFroggyMode(FrogSaveData frogSaveData)
    {
        CurrentlyHasPopup = true;
        var froggyModePopup = Instance.FroggyModeScene.Instantiate<FroggyModePopup>();
        froggyModePopup.FrogSaveData = frogSaveData;
        froggyModePopup.Closed += PopupClosed;
        Instance.PopupUI.AddChild(froggyModePopup);
    }

    /// <summary>
    /// Calls StartDestroy on every FroggyModePopup child of PopupUI and does nothing if there are
    /// none. Any state reset then comes through each popup's Closed event.
    /// </summary>
    static public void CloseFroggyModePopup()
    {
        foreach (var node in Instance.PopupUI.GetChildren())
        {
            if (node is FroggyModePopup popup)
            {
                popup.StartDestroy();
            }
        }
    }

    static public void DisplayPopupObjective(ObjectiveData objective)
    {
        // Objective and new-frog popups follow the same pattern as the others: the data is
        // assigned before AddChild, and PopupClosed handles the close.
        CurrentlyHasPopup = true;
        var popupObjective = Instance.ObjectivePopupScene.Instantiate<ObjectivePopup>();
        popupObjective.Objective = objective;
        popupObjective.Closed += PopupClosed;
        Instance.PopupUI.AddChild(popupObjective);
    }

    static public void DisplayNewFrogFound(FrogSaveData frog)
    {
        CurrentlyHasPopup = true;
        var newFrogFound = Instance.NewFrogPopupScene.Instantiate<NewFrogPopup>();
        newFrogFound.Frog = frog;
        newFrogFound.Closed += PopupClosed;
        Instance.PopupUI.AddChild(newFrogFound);
    }
}
