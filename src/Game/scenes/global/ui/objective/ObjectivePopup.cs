/*
 * Shows an objective's title and text in a popup that slides and fades in on ready, and slides and
 * fades out when the back button or the Back input is released. On instantiation it wires its
 * nodes, takes global input handling and hooks the button. Objective must be set before the node
 * enters the tree, because _Ready reads it. Closing hands input back to the world's main game
 * input manager and emits Closed at once, but frees the node only after the exit tween ends.
 */
using Godot;
using ZallaRo;
using GodotUtilities;
using Game.data;

namespace Game.scenes.@global.ui.objective;

public partial class ObjectivePopup : MarginContainer, IInputHandler
{
	[Node] private Godot.Button BackButton;
	[Node] private RichTextLabel ObjectiveText;
	[Node] private RichTextLabel ObjectiveTitleText;
	
	public ObjectiveData Objective;

	private Tween Tween;
	
	[Signal]
	public delegate void ClosedEventHandler();
	
	[Node] protected PanelContainer Background;
	[Node] protected MarginContainer TweenContainer;

	public override void _Notification(int what)
	{
		// Trigger when the scene is instantiated.
		if (what == NotificationSceneInstantiated)
		{
			this.WireNodes();
			GlobalInputManager.SetInputHandler(this);
			BackButton.ButtonUp += BackButtonPressed;
		}
	}

	public override void _Ready()
	{
		// The BBCode center tags centre both labels' text.
		ObjectiveTitleText.Text = "[center]" + Objective.ObjectiveTitlePopupText + "[/center]";
		ObjectiveText.Text = "[center]" + Objective.ObjectivePopupText + "[/center]";
		StartDisplay();
	}
	
	private void BackButtonPressed()
	{
		GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1, 1));
		StartDestroy();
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
		// The content starts 700 pixels down and hidden; the tween below brings the margin to 0
		// over 0.4 s.
		TweenContainer.AddThemeConstantOverride("margin_top", 700);
		TweenContainer.Modulate = new Color(1, 1, 1, 0);
		Tween.SetParallel();
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1), .5);
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1), .3f);
		Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, .4f).SetTrans(Tween.TransitionType.Quart);
	}
	
	protected void StartDestroy()
	{
		// Stops the entry tween so the two animations don't fight over the same properties.
		GlobalTweenFactory.DisposeProperly(Tween);
		Tween = GlobalTweenFactory.Create();
		Tween.SetParallel();
		Tween.TweenProperty(Background, "modulate", new Color(1, 1, 1, 0), .5);
		Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), .3f);
		Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, .4f).SetTrans(Tween.TransitionType.Quart);
		// Turning parallel off queues the callback after the longest step (0.5 s), so Destroy runs
		// once the fade-out ends.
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
