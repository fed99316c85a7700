/*
 * Runs the in-game overlay. On entering the tree it fills its node fields, registers itself as
 * GlobalCurrentRunManager.UI, subscribes to the popup manager's close event and wires the eight
 * menu buttons. Each button handler ignores the press while a popup is open; otherwise it spawns a
 * click burst, hides the button bar and opens its popup. Announcements of newly found frogs and of
 * objectives wait in two queues, and each popup close shows at most one next item before the
 * button bar returns. Every frame it shows or hides the queued-fly counter.
 */
using Game.data;
using Godot;
using GodotUtilities;
using ZallaRo;
using System.Collections.Generic;
using System.Linq;

namespace Game.scenes.@global.ui;

public partial class UI : CanvasLayer
{
    /// <summary>
    /// These resources are loaded in field initializers, so the load happens when the instance is
    /// constructed rather than when the node enters the tree.
    /// </summary>
    public PackedScene ClickedExplosionScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/ClickedExplosion.tscn");
    public PackedScene PendingFrogIconScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/pending-frogs/PendingFrogIcon.tscn");

    public Texture2D HeartNormal = ResourceLoader.Load<Texture2D>("res://assets/ui/converted/Heart.png");
    public Texture2D HeartRed = ResourceLoader.Load<Texture2D>("res://assets/ui/converted/Heart-Red.png");

    [Node] private Button CurrentFrogsButton;
    [Node] private Button BreedingButton;
    [Node] private Button ShopButton;
    [Node] private Button SwitchTankButton;
    [Node] private Button AchievementsButton;
    [Node] private Button CroakpediaButton;
    [Node] private Button OptionsButton;
    [Node] private Button StatButton;
    /// <summary>
    /// Holds the show or hide tween currently running on ButtonContainer, so the next call can
    /// dispose it before starting a new one.
    /// </summary>
    private Tween ButtonContainerTween;

    [Node] private MarginContainer ButtonContainer;
    [Node] public VBoxContainer ObjectiveContainer;
    [Node] public MarginContainer ObjectiveDisplay;
    [Node] public CanvasLayer PopupUI;
    [Node] private GridContainer PendingFrogHolder;
    [Node] public VBoxContainer FeedTextHolder;
    [Node] public Control ShopTutorialIndicator;
    [Node] private RichTextLabel DemoWishlistText;
    [Node] public HBoxContainer QueuedFlyContainer;
    [Node] public RichTextLabel QueuedFlyCounter;
    
    /// <summary>
    /// First-in-first-out queues: the Add methods append to the end and the Display methods take
    /// from index 0.
    /// </summary>
    public List<ObjectiveData> ObjectivePopups = new List<ObjectiveData>();
    public List<FrogSaveData> NewFrogsFound = new List<FrogSaveData>();

    public override void _Notification(int what)
    {
        if (what == NotificationEnterTree)
        {
            // This must run before the handler subscriptions below, because the [Node] button
            // fields are only filled by WireNodes.
            this.WireNodes();

            // Setting this lets other code, including this class's own handlers, reach this
            // instance through GlobalCurrentRunManager.UI.
            GlobalCurrentRunManager.UI = this;
            GlobalPopupManager.Instance.ClosedPopups += PopupsClosed;

            CurrentFrogsButton.ButtonUp += CurrentFrogsPressed;
            BreedingButton.ButtonUp += BreedingPressed;
            ShopButton.ButtonUp += ShopPressed;
            SwitchTankButton.ButtonUp += SwitchTanksPressed;
            AchievementsButton.ButtonUp += AchievementsPressed;
            CroakpediaButton.ButtonUp += CroakpediaPressed;
            OptionsButton.ButtonUp += OptionsPressed;
            StatButton.ButtonUp += StatPressed;

            if (GlobalFeatureManager.IsDemo())
            {
                DemoWishlistText.Visible = true;
            }
            else
            {
                DemoWishlistText.Visible = false;
            }
        }
    }

    /// <summary>
    /// The counter is shown only when a world exists and it has one or more flies queued. With no
    /// world or zero flies the container is hidden, so no stale count stays on screen.
    /// </summary>
    public override void _Process(double delta)
    {
        if (GlobalCurrentRunManager.CurrentWorld != null &&
            GlobalCurrentRunManager.CurrentWorld.FliesInQueue > 0)
        {
            QueuedFlyContainer.Visible = true;

            QueuedFlyCounter.Text = GlobalDoubleFormatter
                .ValueFormat(GlobalCurrentRunManager.CurrentWorld.FliesInQueue).ToString("F0");
        }
        else
        {
            QueuedFlyContainer.Visible = false;
        }
    }

    public void HideShopIndicator()
    {
        ShopTutorialIndicator.Visible = false;
    }

    public void ShowShopIndicator()
    {
        ShopTutorialIndicator.Visible = true;
    }


    /// <summary>
    /// Each close event takes exactly one branch, in priority order: new-frog announcements, then
    /// objectives, then pending frogs, then handing control to a selected frog, and only then the
    /// button bar. For example, with two new frogs and one objective queued, successive closes show
    /// frog, frog, objective, and the bar returns after the last one closes.
    /// </summary>
    private void PopupsClosed()
    {
        if (NewFrogsFound.Count > 0)
        {
            DisplayNewFrogFoundPopup();
        }
        else if (ObjectivePopups.Count > 0)
        {
            DisplayNextObjectivePopup();
        }
        else if (GlobalFrogManager.HasPendingFrogs())
        {
            GlobalPopupManager.DisplayPendingFrogs();
        }
        else if (GlobalPopupManager.SelectedFrogToControl != null)
        {
            // The selected frog's Id indexes the current world's FrogEntities. The selection is
            // cleared afterwards so a later close does not take control again.
            GlobalCurrentRunManager.CurrentWorld.FrogEntities[GlobalPopupManager.SelectedFrogToControl.Id].TakeControl();
            GlobalPopupManager.SelectedFrogToControl = null;
        }
        else
        {
            ShowButtons();
        }
    }

    public void ShowButtons()
    {
        // The previous tween is disposed first so a running hide and a new show do not animate the
        // same properties against each other.
        GlobalTweenFactory.DisposeProperly(ButtonContainerTween);
        ButtonContainerTween = GlobalTweenFactory.Create();
        // SetParallel makes the fade and the slide run at the same time instead of one after the
        // other.
        ButtonContainerTween.SetParallel();
        ButtonContainerTween.TweenProperty(ButtonContainer, "modulate",
            new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.5f);

        // A top margin of 0 slides the bar back to its resting place, eased with a cubic curve
        // over 0.4 seconds.
        ButtonContainerTween.TweenProperty(ButtonContainer, "theme_override_constants/margin_top",
            0, 0.4f).SetTrans(Tween.TransitionType.Cubic);
    }

    public void HideButtons()
    {
        GlobalTweenFactory.DisposeProperly(ButtonContainerTween);
        ButtonContainerTween = GlobalTweenFactory.Create();
        ButtonContainerTween.SetParallel();
        ButtonContainerTween.TweenProperty(ButtonContainer, "modulate",
            new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.35f);

        // A top margin of -600 moves the container up past the top edge while it fades to alpha 0
        // in 0.35 seconds, slightly faster than the slide.
        ButtonContainerTween.TweenProperty(ButtonContainer, "theme_override_constants/margin_top",
            -600, 0.4f).SetTrans(Tween.TransitionType.Cubic);
    }

    private void OptionsPressed()
    {
        // Every menu handler opens with this guard, so a press while any popup is open does
        // nothing, not even the click effect.
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));

        HideButtons();
        GlobalPopupManager.DisplayOptions(false);
    }

    private void StatPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));

        HideButtons();
        GlobalPopupManager.DisplayStats();
    }

    private void CroakpediaPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        HideButtons();
        GlobalPopupManager.DisplayCroakpedia();
    }

    private void AchievementsPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        HideButtons();
        GlobalPopupManager.DisplayAchievements();
    }

    private void SwitchTanksPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        HideButtons();
        GlobalPopupManager.DisplaySwitchTanks();
    }

    private void ShopPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));

        HideButtons();
        GlobalPopupManager.DisplayShop();
    }

    private void CurrentFrogsPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));

        HideButtons();
        GlobalPopupManager.DisplayCurrentTankFrogs();
    }

    private void BreedingPressed()
    {
        if (GlobalPopupManager.CurrentlyHasPopup)
        {
            return;
        }

        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        HideButtons();
        GlobalPopupManager.DisplayBreeding();
    }

    public void SpawnClickExplosionAtMouse(Color color)
    {
        ClickedExplosion explosion = ClickedExplosionScene.Instantiate<ClickedExplosion>();
        // Multiplying by 1.2 scales every channel, alpha included. White (1, 1, 1, 1) becomes
        // (1.2, 1.2, 1.2, 1.2), which brightens the effect past its normal colours.
        explosion.Modulate = color * 1.2f;
        explosion.GlobalPosition = ButtonContainer.GetGlobalMousePosition();
        // The effect is parented under the PopupUI layer rather than under the button container.
        GlobalCurrentRunManager.UI.PopupUI.AddChild(explosion);
    }

    internal void RemovePendingFrog()
    {
        // Removes the most recently added icon. QueueFree defers the removal to the end of the
        // frame, so GetChildCount still counts it until then.
        PendingFrogHolder.GetChild(PendingFrogHolder.GetChildCount() - 1).QueueFree();
    }

    internal void AddPendingFrog(FrogSaveData frog)
    {
        PendingFrogIcon icon = PendingFrogIconScene.Instantiate<PendingFrogIcon>();
        icon.FrogSaveData = frog;
        icon.Delay = 0.0f; // There is no delay. Its in case we want one for this.
        PendingFrogHolder.AddChild(icon);
    }

    private void DisplayNextObjectivePopup()
    {
        HideButtons();
        // Callers only reach this method with an item queued: PopupsClosed checks the count, and
        // AddObjectivePopup adds an item just before.
        var objective = ObjectivePopups.FirstOrDefault();
        ObjectivePopups.RemoveAt(0);
        GlobalPopupManager.DisplayPopupObjective(objective);
    }

    /// <summary>
    /// With no popup open the objective is shown at once. Otherwise it waits in the queue until a
    /// later PopupsClosed takes it.
    /// </summary>
    internal void AddObjectivePopup(ObjectiveData objective)
    {
        ObjectivePopups.Add(objective);
        if (!GlobalPopupManager.CurrentlyHasPopup)
        {
            DisplayNextObjectivePopup();
        }
    }

    private void DisplayNewFrogFoundPopup()
    {
        HideButtons();
        var frog = NewFrogsFound.FirstOrDefault();
        NewFrogsFound.RemoveAt(0);
        GlobalPopupManager.DisplayNewFrogFound(frog);
    }
    
    /// <summary>
    /// Works like AddObjectivePopup, but PopupsClosed serves this queue before objectives, so
    /// new-frog announcements go first.
    /// </summary>
    internal void AddNewFrogFoundPopup(FrogSaveData frog)
    {
        NewFrogsFound.Add(frog);
        if (!GlobalPopupManager.CurrentlyHasPopup)
        {
            DisplayNewFrogFoundPopup();
        }
    }

    /// <summary>
    /// Switches the breeding button between its two heart icons, which other code triggers through
    /// these two methods.
    /// </summary>
    internal void SetHeartNormal()
    {
        BreedingButton.Icon = HeartNormal;
    }

    internal void SetHeartRed()
    {
        BreedingButton.Icon = HeartRed;
    }
}
