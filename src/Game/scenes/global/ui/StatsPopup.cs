/*
 * Shows a stats panel with one card per shop frog pack and counts of discovered frogs, animated in
 * and out. Nodes are wired and input is captured at instantiation. _Ready builds the cards and the
 * counts, and the counts refresh whenever the frog manager reports a new frog type. StartDisplay
 * slides the content up from a 700 margin while fading it in. StartDestroy reverses this, returns
 * input to the world's main game handler, emits Closed, and hides the panel once the tween ends.
 */
using Game.scenes.global.ui.pop_ups.stats;
using Godot;
using GodotUtilities;
using ZallaRo;
using System.Linq;

namespace Game.scenes.global.ui;

[Scene]
public partial class StatsPopup : MarginContainer, IInputHandler
{
    [Node]
    private Button BackButton;

    [Node]
    private VBoxContainer PackHolder;

    [Node]
    private RichTextLabel DiscoveredPercent;

    [Node]
    private RichTextLabel EpicDiscoveredPercent;

    /// <summary>
    /// CacheMode.Reuse shares an already cached copy of the card scene instead of loading it again.
    /// </summary>
    private PackedScene StatPackCardScene =
        ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/stats/StatPackCard.tscn", null,
            ResourceLoader.CacheMode.Reuse);

    private Tween Tween;

    [Node]
    protected PanelContainer Background;

    [Node]
    protected MarginContainer TweenContainer;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            GlobalInputManager.SetInputHandler(this);
            BackButton.ButtonUp += BackButtonPressed;
            // The singleton's event holds a reference to this popup, so the Predelete branch
            // removes the handler and a freed popup no longer receives new-frog notifications.
            GlobalFrogManager.Instance.NewFrogType += NewFrogDiscovered;
        }
        else if (what == NotificationPredelete)
        {
            GlobalFrogManager.Instance.NewFrogType -= NewFrogDiscovered;
        }
    }

    public override void _Ready()
    {
        PopulateCards();
        PopulateStats();
    }


    private void NewFrogDiscovered(string frogId)
    {
        PopulateStats();
    }

    private void PopulateStats()
    {
        // Only values equal to "EPIC" count as epic, while any non-null value counts as
        // discovered; values {EPIC, COMMON, null} give 1 epic and 2 discovered.
        var epicDiscoveredCount = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p =>
            p == "EPIC").Count();
        var discoveredCount = GlobalCurrentRunManager.SaveData.DiscoveredFrogs.Values.Where(p => p != null).Count();

        DiscoveredPercent.Text = $"{discoveredCount} - frogs discovered";
        EpicDiscoveredPercent.Text = $"{epicDiscoveredCount} - epic quality frogs";
    }

    private void PopulateCards()
    {
        foreach (var pData in GlobalDataManager.ShopFrogPackDataRaw.Values)
        {
            // The ALL_FROGS_PACK entry gets no card.
            if (pData.Id == "ALL_FROGS_PACK") continue;
            var card = StatPackCardScene.Instantiate<StatPackCard>();
            card.PackData = pData;
            PackHolder.AddChild(card);
        }
    }

    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1, 1));
        StartDestroy();
    }

    public void HandleInputEvent(InputEvent input)
    {
        // Reads the polled action state, not the passed event, and reacts when Back is released.
        if (Input.IsActionJustReleased(InputEventType.Back.Value))
            StartDestroy();
    }

    public void StartDisplay()
    {
        Visible = true;
        GlobalInputManager.SetInputHandler(this);
        Tween = GlobalTweenFactory.Create();


        // Sets the start state for the slide: content pushed 700 down and fully transparent, while
        // Background's modulate is left as it is.
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1, 1, 1, 0);

        // In parallel mode the three tweeners run at once, so the entry lasts 0.5 seconds, the
        // length of the longest one.
        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), 0.5f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.3f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);
    }

    protected void StartDestroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();

        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), 0.5f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), 0.3f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);

        // Switching back to sequential mode makes the Destroy callback wait until all three exit
        // tweeners finish.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));

        // Input and the Closed signal are handed back at once, while the exit animation is still
        // playing.
        GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
        EmitSignal(SignalName.Closed);
    }

    [Signal]
    public delegate void ClosedEventHandler();

    /// <summary>
    /// Only hides the popup, so StartDisplay can show it again; DestroyAndClear also queues the
    /// node for freeing.
    /// </summary>
    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        Visible = false;
    }

    internal void DestroyAndClear()
    {
        Destroy();
        QueueFree();
    }
}
