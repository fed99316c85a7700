/*
 * Modal pop-up that lists every unlocked tank as a MoveFrogOption and fades itself in and out. On
 * instantiation it saves the active input handler and installs itself, so Back input reaches
 * HandleInputEvent, and StartDestroy hands input back to the saved handler. _Ready builds the
 * options and passes Frog to each, so Frog has to be set before the pop-up joins the tree. Closing
 * emits Closed at once, but the node is freed only after the fade-out tween ends.
 */
using Godot;
using GodotUtilities;
using ZallaRo;
using Game.data;
using Game.scenes.global.ui.shared;

namespace Game.scenes.global.ui.pop_ups.frogs
{
public partial class MoveFrogPopup: MarginContainer, IInputHandler
{
  [Signal] public delegate void ClosedEventHandler();

  public global::Game.scenes.entities.FrogEntity Frog { get; internal set; }
  private PackedScene MoveFrogOptionScene = GD.Load<PackedScene>("res://scenes/global/ui/pop-ups/frogs/MoveFrogOption.tscn");
  [Node] private Button BackButton;
  [Node] private HBoxContainer TankHolder;

  private IInputHandler PreviousInputHandler;
  private Tween Tween;
  internal bool IsClosing { get; private set; }
  [Node] protected PanelContainer Background;
  [Node] protected MarginContainer TweenContainer;

  public override void _Notification(int what)
  {
    if (what == NotificationSceneInstantiated)
    {
      this.WireNodes();
      // Read before replacing, or closing would restore this pop-up as its own handler.
      PreviousInputHandler = GlobalInputManager.InputHandler;
      GlobalInputManager.SetInputHandler(this);
      BackButton.ButtonUp += BackButtonPressed;
    }
  }

  void BackButtonPressed()
  {
    GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1));
    StartDestroy();
  }

  public override void _Ready()
  {
    PopulateValues();
    StartDisplay();
  }

  void PopulateValues()
  {
    foreach (TankData tankData in GlobalDataManager.TankDataRaw.Values) {
      if (GlobalCurrentRunManager.SaveData.TanksUnlocked[tankData.Id]) {
        MoveFrogOption option = MoveFrogOptionScene.Instantiate<MoveFrogOption>();
        option.TankData = tankData;
        option.MoveFrogPopup = this;
        option.Frog = this.Frog;
        TankHolder.AddChild(option);
      }
    }
  }

  public void HandleInputEvent(InputEvent input)
  {
    if (Input.IsActionJustReleased(InputEventType.Back.Value))
    {
      StartDestroy();
    }
  }

  protected void StartDisplay()
  {
    Tween = GlobalTweenFactory.Create();

    // The panel starts 700 pixels lower and transparent, then rises to a zero margin with a Back
    // overshoot.
    TweenContainer.AddThemeConstantOverride("margin_top", 700);

    TweenContainer.Modulate = new Color(1, 1, 1, 0);

    Tween.SetParallel();
    Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 1), 0.5F);

    Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.3F);
    Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4F)
      .SetTrans(Tween.TransitionType.Back);
  }


  public void StartDestroy()
  {
    // A second Back or tank click while fading out does not close it again.
    if (IsClosing) return;
    IsClosing = true;

    // Stops a fade-in that is still running, so it cannot fight the fade-out tweens on the same
    // properties.
    GlobalTweenFactory.DisposeProperly(Tween);

    Tween = GlobalTweenFactory.Create();

    Tween.SetParallel();
    Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), 0.5F);

    Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), 0.3F);
    Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4F)
      .SetTrans(Tween.TransitionType.Back);

    // Turning parallel off makes the callback wait until the longest step, the 0.5 second
    // background fade, has ended.
    Tween.SetParallel(false);
    Tween.TweenCallback(Callable.From(() => Destroy()));

    GlobalInputManager.SetInputHandler(PreviousInputHandler);

    // Listeners hear Closed when fading starts, not when the node is freed.
    EmitSignal(SignalName.Closed);
  }
  public void Destroy()
  {
    GlobalTweenFactory.DisposeProperly(Tween);

    QueueFree();
  }
}

}
