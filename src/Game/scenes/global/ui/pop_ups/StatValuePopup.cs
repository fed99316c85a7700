/*
 * Shows a popup that slides up and fades in, takes over input while open, and closes on the back
 * button or the Back action. Closing returns input to the main game input manager and emits Closed
 * at once. The node is freed only after the exit tween finishes. Both animations share the one
 * Tween field, so the entry tween is disposed before the exit tween starts.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups;

public partial class StatValuePopup : MarginContainer, IInputHandler
{
    [Signal]
    public delegate void ClosedEventHandler();
    
    [Node]
    private Button BackButton;

    [Node]
    private VBoxContainer StatHolder;
    
    private Tween Tween;
    
    [Node]
    protected PanelContainer Background;
    [Node]
    protected MarginContainer TweenContainer;

    
    public override void _Notification(int what)
    {
        // Wiring here rather than in _Ready fills the [Node] fields as soon as the scene is
        // instantiated, so BackButton exists before its event is hooked and before _Ready runs
        // StartDisplay.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            
            GlobalInputManager.SetInputHandler(this);
            BackButton.ButtonUp += BackButtonPressed;
        }
    }
    public override void _Ready()
    {
        StartDisplay();
    }
    
    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1));
        StartDestroy();
    }

    public void HandleInputEvent(InputEvent input)
    {
        if (Input.IsActionJustReleased(InputEventType.Back.Value)){
            StartDestroy();
        }
    }

    protected void StartDisplay()
    {
        Tween = GlobalTweenFactory.Create();
        // Starts the panel 700 pixels down and transparent so the parallel tweens below can
        // animate it into place.
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1,1,1, 0);
        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1,1,1,1), 0.50f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,1), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.40f).SetTrans(Tween.TransitionType.Quart);
    }

    protected void StartDestroy()
    {
        
        GlobalTweenFactory.DisposeProperly(Tween);
        
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1,1,1,0), 0.50f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,0), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.40f).SetTrans(Tween.TransitionType.Quart);
       
        
        // With parallel mode off, the callback waits until every tween above ends, so Destroy runs
        // after the longest one, at 0.5 seconds.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));
        GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
        EmitSignal(SignalName.Closed);

    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
}
