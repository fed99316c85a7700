/*
 * Shows a summary of what happened while the player was away: it fills two rich-text labels from
 * GrownFrogs and MoneyEarned, then slides and fades itself in. On instantiation it wires its child
 * nodes, takes global input and hooks the exit button. The button or a released Back action plays
 * the reverse animation, returns input to the current world's main input manager, emits Closed,
 * and frees the node once the tween ends.
 */
using Godot;
using ZallaRo;
using GodotUtilities;

namespace Game.scenes.@global.ui.pop_ups;

public partial class CatchupPopup : MarginContainer, IInputHandler
{
    [Node]
    private Button ExitButton;
    [Node]
    private RichTextLabel MoneyEarnedText, FrogsGrownText;

    public int GrownFrogs { get; set; }
    public double MoneyEarned { get; set; }

    [Signal]
    public delegate void ClosedEventHandler();
    private Tween Tween;

    [Node]
    protected PanelContainer Background;
    [Node]
    protected MarginContainer TweenContainer;

    public override void _Notification( int what )
    {
        // Wiring happens at instantiation, before _Ready, so PopulateValues can use the node
        // fields; GrownFrogs and MoneyEarned must be set before the node enters the tree.
        if ( what == NotificationSceneInstantiated )
        {
            this.WireNodes();
            GlobalInputManager.SetInputHandler( this );

            ExitButton.ButtonUp += StartButtonPressed;
        }
    }

    void StartButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse( new Color(1, 1, 1, 1) );
        StartDestroy();
    }

    public override void _Ready()
    {
        PopulateValues();
        StartDisplay();
    }

    private void PopulateValues()
    {
        // With zero grown frogs the frog line is hidden rather than reading "0 frogs".
        if ( GrownFrogs == 0 )
        {
            FrogsGrownText.Visible = false;
        }
        else
        {
            FrogsGrownText.Text = $"[center]{GrownFrogs} frogs have fully grown![/center]";
        }
        MoneyEarnedText.Text = "[center]While away your frogs earned " +
            $"\r\n${GlobalDoubleFormatter.DisplayFormat(MoneyEarned)}" +
            "![/center]";
    }

    public void HandleInputEvent( InputEvent input )
    {
        if ( Input.IsActionJustReleased( InputEventType.Back.Value ) )
        {
            StartDestroy();
        }
    }

    protected void StartDisplay()
    {
        Tween = GlobalTweenFactory.Create();
        // Sets the starting state of a 700 top margin and zero alpha; the parallel tweens then
        // bring the margin to 0 over 0.4s while fading in.
        TweenContainer.AddThemeConstantOverride( "margin_top", 700 );
        TweenContainer.Modulate = new Color( 1, 1, 1, 0 );

        Tween.SetParallel();
        Tween.TweenProperty( Background, "modulate",
                             new Color( 1, 1, 1, 1 ), 0.5f );
        Tween.TweenProperty( TweenContainer, "modulate",
                             new Color( 1, 1, 1, 1 ), 0.3f );
        Tween.TweenProperty(
                TweenContainer, "theme_override_constants/margin_top",
                0, 0.4f ).SetTrans( Tween.TransitionType.Quart );
    }

    protected void StartDestroy()
    {
        // Ends the opening tween so it cannot keep driving the same properties during the close.
        GlobalTweenFactory.DisposeProperly( Tween );
        Tween = GlobalTweenFactory.Create();

        Tween.SetParallel();
        Tween.TweenProperty( Background, "modulate",
                             new Color( 1, 1, 1, 0 ), 0.5f );
        Tween.TweenProperty( TweenContainer, "modulate",
                             new Color( 1, 1, 1, 0 ), 0.3f );
        Tween.TweenProperty(
                TweenContainer, "theme_override_constants/margin_top",
                700, 0.4f ).SetTrans( Tween.TransitionType.Quart );

        // Turning parallel off makes Destroy wait until all three closing tweens finish, which
        // takes 0.5s.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));
        // Input handback and Closed happen at once, not after the fade-out.
        GlobalInputManager.SetInputHandler( GlobalCurrentRunManager.CurrentWorld.MainGameInputManager );
        EmitSignal( SignalName.Closed );
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly( Tween );

        QueueFree();
    }
}
