/*
 * Shows a popup listing achievements from the save data, with completed ones first, and animates
 * it in and out with a tween. When the scene is instantiated it wires its nodes, takes over global
 * input and hooks up the back button. _Ready then fills the count label and the card grid and
 * starts the slide-in tween. The back button or the Back input action calls StartDestroy. That
 * replaces the running tween with a fade-out, hands input back to the world's main game input
 * manager, emits Closed, and chains Destroy to free the node once the fade ends.
 */
using Game.scenes.global.ui.pop_ups.achievements;
using Godot;
using GodotUtilities;
using ZallaRo;
using System.Linq;

namespace Game.scenes.@global.ui.pop_ups;

/// <summary>
/// Achievements popup for viewing achievements.
/// </summary>
public partial class AchievementsPopup : MarginContainer, IInputHandler
{
    #region Nodes

    [Node] private Button BackButton;
    [Node] private GridContainer AchievementsHolder;
    [Node] private RichTextLabel AchievementPercent;

    /// <summary>
    /// Loaded when each popup instance is constructed, not shared between instances.
    /// </summary>
    private PackedScene AchievementCardScene
        = GD.Load<PackedScene>("res://scenes/global/ui/pop-ups/achievements/AchievementCard.tscn");

    private Tween Tween;

    [Node] protected PanelContainer Background;
    [Node] protected MarginContainer TweenContainer;

    #endregion

    #region Signals

    // You can directly connect signals from the editor to these functions as well.
    // Do not wire directly to the destroy function, it is called internally from 
    // animations

    [Signal]
    public delegate void ClosedEventHandler();

    #endregion

    #region Engine
    public override void _Notification(int what)
    {
        // This notification arrives once, before _Ready, so the node fields are already set when
        // _Ready uses them.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();

            GlobalInputManager.SetInputHandler(this);
            BackButton.ButtonUp += BackButtonPressed;
        }
    }

    public override void _Ready()
    {
        PopulateAchievementPercent();
        PopulateAchievements();

        this.StartDisplay();
    }

    #endregion

    #region UI

    private void PopulateAchievementPercent()
    {
        var totalAchievements = GlobalCurrentRunManager.SaveData.Achievements.Count;
        // Counts entries whose value is true; only this count reaches the label.
        var completedAchievements = GlobalCurrentRunManager.SaveData.Achievements.Where(p => p.Value).Count();
        var achievementPercent = completedAchievements / (float)totalAchievements;

        AchievementPercent.Text = $"{completedAchievements} achievements completed";
    }

    private void PopulateAchievements()
    {
        // Ordering by a bool in descending order puts true (completed) before false, and the
        // stable sort keeps save order within each group.
        var sortedAchievements = GlobalCurrentRunManager.SaveData.Achievements.OrderByDescending(p => p.Value).ToList();

        foreach (var achievement in sortedAchievements)
        {
            // Save entries with no matching achievement data get no card.
            if (GlobalDataManager.AchievementDataRaw.ContainsKey(achievement.Key))
            {
                AchievementCard card = AchievementCardScene.Instantiate<AchievementCard>();

                // Assigned before AddChild, so the card already has its data when it enters the
                // tree.
                card.AchievementData = GlobalDataManager.AchievementDataRaw[achievement.Key];

                AchievementsHolder.AddChild(card);
            }
        }
    }

    #endregion

    #region Signal Methods

    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(Colors.White);
        this.StartDestroy();
    }

    #endregion

    #region Input

    public void HandleInputEvent(InputEvent input)
    {
        // Reads the global action state rather than the passed event.
        if (Godot.Input.IsActionJustReleased(InputEventType.Back.Value))
        {
            this.StartDestroy();
        }
    }

    #endregion

    #region Tweener

    /// <summary>
    /// Starts the display animation of the popup.  Primarily controlled by a tween.
    /// </summary>
    protected void StartDisplay()
    {
        this.Tween = GlobalTweenFactory.Create();

        // Content starts 700 pixels down and transparent, then slides up to a margin of 0 while
        // fading in.
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1, 1, 1, 0);

        // All three steps run at once, so the whole intro lasts 0.5 s, the longest step.
        this.Tween.SetParallel();
        this.Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), .5f);
        this.Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), .3f);
        this.Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);
    }

    /// <summary>
    /// Starts the destruction animation after the closed button is pressed.
    /// </summary>
    protected void StartDestroy()
    {
        // Stops the display tween so it cannot keep animating against the hide tween.
        GlobalTweenFactory.DisposeProperly(this.Tween);

        this.Tween = GlobalTweenFactory.Create();

        this.Tween.SetParallel();
        this.Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), .5f);
        this.Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), .3f);
        this.Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);
        // Turning parallel off makes the callback wait for the 0.5 s fade before Destroy frees the
        // node.
        this.Tween.SetParallel(false);
        this.Tween.TweenCallback(Callable.From(this.Destroy));

        // Input is handed back at once, so Back presses during the fade-out no longer reach this
        // popup.
        GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);

        // Closed fires when closing starts, not when the node is freed.
        this.EmitSignal(SignalName.Closed);
    }

    /// <summary>
    /// Fully destroys the popup and frees the node.
    /// </summary>
    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(this.Tween);

        this.QueueFree();
    }

    #endregion
}
