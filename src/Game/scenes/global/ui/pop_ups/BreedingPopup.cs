using System.Collections.Generic;
using System.Linq;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.@global.ui.pop_ups;

/// <summary>
/// Breeds two adult frogs of the current tank. The parents are picked one at a time through the
/// frog list; the baby is the first parent's kind and carries one pending quality from each
/// parent, which it gets when it grows up. Locked until enough frogs are discovered.
/// </summary>
public partial class BreedingPopup : MarginContainer, IInputHandler
{
    [Node] private Button BackButton;
    [Node] private Button ParentOneButton;
    [Node] private Button ParentTwoButton;
    [Node] private Button BreedButton;
    [Node] private RichTextLabel Price;
    [Node] private RichTextLabel LockedText;

    [Signal]
    public delegate void ClosedEventHandler();

    private FrogSaveData ParentOne;
    private FrogSaveData ParentTwo;
    private int SelectingParent;
    private bool IsDiscoveredFrogsLocked;
    private IInputHandler PreviousInputHandler;

    private Tween Tween;
    [Node] protected PanelContainer Background;
    [Node] protected MarginContainer TweenContainer;

    /// <summary>
    /// Built hidden on every world load, like the shop. Breedings already running (restored from
    /// the save) are completed by the popup of the world on view.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();

            BackButton.ButtonUp += BackButtonPressed;
            ParentOneButton.ButtonUp += ParentOneButtonPressed;
            ParentTwoButton.ButtonUp += ParentTwoButtonPressed;
            BreedButton.ButtonUp += BreedButtonPressed;

            foreach (var timer in GlobalFrogManager.BreedingTimers.Values)
            {
                timer.TimeComplete += BreedingComplete;
            }

            GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
            UpdateLock();
        }
    }

    private static int DiscoveredFrogs() =>
        GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();

    private void NewFrogDiscovered(string frogId)
    {
        // Shown once, when the discovered count first reaches the requirement.
        if (IsDiscoveredFrogsLocked && DiscoveredFrogs() >= GlobalDataManager.SetupDataRaw.BreedingNeededFrogsDiscovered)
        {
            GlobalObjectiveManager.DisplayBreedingUnlocked();
        }

        UpdateLock();
    }

    private void UpdateLock()
    {
        int needed = GlobalDataManager.SetupDataRaw.BreedingNeededFrogsDiscovered - DiscoveredFrogs();
        IsDiscoveredFrogsLocked = needed > 0;
        LockedText.Visible = IsDiscoveredFrogsLocked;
        LockedText.Text = $"[center]Discover {needed} more frogs[/center]";
    }

    /// <summary>
    /// The cost is BreedingCostMultiplyer times the two parents' sell prices.
    /// </summary>
    private double GetPrice() =>
        GlobalDataManager.SetupDataRaw.BreedingCostMultiplyer * (ParentOne.SellPrice + ParentTwo.SellPrice);

    private void UpdateSelection()
    {
        ParentOneButton.Text = ParentOne == null ? "Choose a frog" : GlobalDataManager.GetFrogDataFromFrogSave(ParentOne).Name;
        ParentTwoButton.Text = ParentTwo == null ? "Choose a frog" : GlobalDataManager.GetFrogDataFromFrogSave(ParentTwo).Name;
        Price.Text = ParentOne == null || ParentTwo == null
            ? string.Empty
            : $"[center]${GlobalDoubleFormatter.DisplayFormat(GetPrice())}[/center]";
    }

    private void ParentOneButtonPressed() => ChooseParent(1);

    private void ParentTwoButtonPressed() => ChooseParent(2);

    /// <summary>
    /// Opens the tank's frog list in selection mode; a frog card's select button picks the parent
    /// and closes the list.
    /// </summary>
    private void ChooseParent(int parent)
    {
        if (IsDiscoveredFrogsLocked)
        {
            return;
        }

        SelectingParent = parent;
        GlobalCurrentRunManager.CurrentlySelectedFrogToBreed = null;
        GlobalEventManager.Raise("SELECT_FROG_BREEDING", null);
        GlobalPopupManager.CurrentFrogsPopup.Closed += FrogListClosed;
        GlobalPopupManager.DisplayCurrentTankFrogsForBreeding();
    }

    private void FrogListClosed()
    {
        GlobalPopupManager.CurrentFrogsPopup.Closed -= FrogListClosed;
        GlobalEventManager.Raise("DESELECT_FROG_BREEDING", null);

        var selected = GlobalCurrentRunManager.CurrentlySelectedFrogToBreed;
        GlobalCurrentRunManager.CurrentlySelectedFrogToBreed = null;
        if (selected == null)
        {
            return;
        }

        // A parent chosen earlier for this slot goes back to the list.
        var previous = SelectingParent == 1 ? ParentOne : ParentTwo;
        if (previous != null && previous != selected)
        {
            previous.SelectedForBreeding = false;
        }

        if (SelectingParent == 1)
            ParentOne = selected;
        else
            ParentTwo = selected;

        UpdateSelection();
    }

    private void BreedButtonPressed()
    {
        if (IsDiscoveredFrogsLocked || ParentOne == null || ParentTwo == null)
        {
            return;
        }

        double price = GetPrice();
        if (!GlobalCurrentRunManager.MakePurchase(price, false))
        {
            GlobalPopupManager.DisplayFeedText("Not enough money to make purchase!");
            return;
        }

        GlobalSoundManager.PlayPurchased();
        GlobalPopupManager.CreateGoldAdjustmentEffect(-price);

        // Breeding takes as long as the first parent's kind takes to grow.
        int time = GlobalDataManager.ShopFrogPackDataRaw[ParentOne.PackPurchasedFrom].GetGrowthTime(ParentOne);
        BreedingSaveData breeding = new BreedingSaveData
        {
            Id = System.Guid.NewGuid().ToString(),
            TankId = GlobalCurrentRunManager.CurrentlyViewedWorld,
            FrogSaveOneId = ParentOne.Id,
            FrogSaveTwoId = ParentTwo.Id,
            TimeLeftUntilCompleted = time,
            MaximumTime = time
        };
        GlobalCurrentRunManager.SaveData.Breedings.Add(breeding.Id, breeding);

        foreach (var parent in new[] { ParentOne, ParentTwo })
        {
            parent.BreedingId = breeding.Id;
            parent.HasBreed = true;
            parent.SelectedForBreeding = false;
        }

        GlobalFrogManager.InitializeTimerForBreeding(breeding);
        GlobalFrogManager.BreedingTimers[breeding.Id].TimeComplete += BreedingComplete;
        GlobalCurrentRunManager.BreedingJustStarted(breeding.Id);

        foreach (var parent in new[] { ParentOne, ParentTwo })
        {
            if (GlobalCurrentRunManager.CurrentWorld.FrogEntities.TryGetValue(parent.Id, out var frogEntity))
            {
                frogEntity.SetupBreeding();
            }
        }

        GlobalCurrentRunManager.UI.SetHeartRed();

        ParentOne = null;
        ParentTwo = null;
        UpdateSelection();
        StartDestroy();
    }

    /// <summary>
    /// The baby is queued as a pending frog of the first parent's kind, pack and rarity, with the
    /// first quality of each parent as its pending qualities.
    /// </summary>
    private async void BreedingComplete(BreedingSaveData breeding)
    {
        var frogs = GlobalCurrentRunManager.SaveData.Frogs;
        var parents = new[] { breeding.FrogSaveOneId, breeding.FrogSaveTwoId }
            .Select(id => frogs.FirstOrDefault(f => f.Id == id))
            .Where(f => f != null)
            .ToList();
        List<FrogSaveQuality> pendingQualities = parents
            .Where(p => p.Qualities.Count > 0)
            .Select(p => new FrogSaveQuality { QualityId = p.Qualities[0].QualityId, QualityType = p.Qualities[0].QualityType })
            .ToList();

        var first = parents[0];
        FrogSaveData baby = GlobalFrogManager.AddPendingFrog(GlobalDataManager.GetFrogDataFromFrogSave(first),
            first.PackPurchasedFrom, first.RarityId, pendingQualities);

        GlobalCurrentRunManager.SaveData.Breedings.Remove(breeding.Id);
        GlobalCurrentRunManager.SaveData.TotalFrogsBreed++;
        GlobalEventManager.Raise("FROG_BREED", new FrogBreedEvent { FrogSaveData = baby });
        GlobalCurrentRunManager.EmitBreedingCompleted(breeding.Id);

        if (GlobalCurrentRunManager.SaveData.Breedings.Count == 0)
        {
            GlobalCurrentRunManager.UI.SetHeartNormal();
        }

        GlobalObjectiveManager.DisplayBreedingComplete(breeding);

        // The other completion handlers find the parents by their BreedingId, so it is cleared a
        // frame later; the parents then show as mated.
        await ToSignal(GetTree(), "process_frame");
        foreach (var parent in parents)
        {
            parent.BreedingId = null;
        }
    }

    public void HandleInputEvent(InputEvent input)
    {
        if (Input.IsActionJustReleased(InputEventType.Back.Value))
        {
            StartDestroy();
        }
    }

    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1, 1));
        StartDestroy();
    }

    public void StartDisplay()
    {
        Visible = true;
        PreviousInputHandler = GlobalInputManager.InputHandler;
        GlobalInputManager.SetInputHandler(this);
        UpdateSelection();

        Tween = GlobalTweenFactory.Create();
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1, 1, 1, 0);

        Tween.SetParallel(true);
        Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), .5F);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), .3F);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, .4F).SetTrans(Tween.TransitionType.Quart);
    }

    private void StartDestroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);

        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel(true);
        Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), .5F);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), .3F);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, .4F).SetTrans(Tween.TransitionType.Quart);
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));

        GlobalInputManager.SetInputHandler(PreviousInputHandler);
        EmitSignal(SignalName.Closed);
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        Visible = false;
    }

    /// <summary>
    /// Drops this popup when a new world loads; the next one takes over the running breedings.
    /// </summary>
    public void DestroyAndClear()
    {
        Destroy();

        foreach (var timer in GlobalFrogManager.BreedingTimers.Values)
        {
            timer.TimeComplete -= BreedingComplete;
        }

        GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
        QueueFree();
    }
}
