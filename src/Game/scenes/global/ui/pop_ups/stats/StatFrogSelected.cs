/*
 * A popup that shows a selected frog's picture, name, rarity and quality, sliding in when ready
 * and out when closed. When the scene is instantiated, it wires its nodes and takes over global
 * input, remembering the previous handler. FrogData and QualityData must be assigned before the
 * node enters the tree, because _Ready reads them. The back button or the Back action starts an
 * exit tween, hands input back, emits Closed at once, and frees the node only after the tween
 * ends.
 */
using Godot;

using GodotUtilities;
using Game.data.frogs;
using Game.data;
using Game.scenes.@global.ui.shared;
using ZallaRo;

namespace Game.scenes.@global.ui.pop_ups.stats;

public partial class StatFrogSelected : MarginContainer, IInputHandler
{
    public FrogData FrogData;
    public QualityData QualityData;

    [Node] private Button BackButton;
    [Node] private RichTextLabel FrogName;
    [Node] private RichTextLabel Rarity;
    [Node] private RichTextLabel Quality;
    [Node] private TextureRect FrogTexture;
    [Node] private BlobPanelContainer FrogCard;
    private IInputHandler PreviousInputHandler;

    private Tween Tween;
    [Node] protected PanelContainer Background;
    [Node] protected MarginContainer TweenContainer;

    [Signal]
    public delegate void ClosedEventHandler();

    public override void _Notification(int what)
    {
        // This notification arrives at instantiation, before _Ready, so input is captured even
        // before the popup is in the tree.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            this.BackButton.ButtonUp += this.BackButtonPressed;

            this.PreviousInputHandler = GlobalInputManager.InputHandler;
            GlobalInputManager.SetInputHandler(this);
        }
    }

    public override void _Ready()
    {
        this.FrogTexture.Texture = this.FrogData.FrogTexture;
        this.FrogName.Text = "[center]" + this.FrogData.Name + "[/center]";
        // The null-forgiving operator only silences the warning, so a frog with no rarity throws
        // here.
        this.Rarity.Text = "[center]" + GlobalDataManager.GetRarityByFrogData(this.FrogData)!.Name + "[/center]";
        // Scaling by 1.2 brightens each channel, so 0.5 becomes 0.6.
        this.Rarity.Modulate = GlobalDataManager.GetRarityByFrogData(this.FrogData)!.Color * 1.2f;
        this.FrogCard.ChangeColor(GlobalDataManager.GetRarityByFrogData(this.FrogData)!.Color);
        this.Quality.Text = "[center]" + this.QualityData.Name + "[/center]";
        this.Quality.Modulate = this.QualityData.Color * 1.2f;

        this.StartDisplay();
    }

    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1, 1, 1, 1));
        this.StartDestroy();
    }

    public void HandleInputEvent(InputEvent input)
    {
        if (Input.IsActionJustReleased(InputEventType.Back.Value))
        {
            this.StartDestroy();
        }
    }

    protected void StartDisplay()
    {
        this.Tween = GlobalTweenFactory.Create();

        // Sets the start state of 700 px lower and fully transparent, and the Back transition
        // overshoots before it settles at 0.
        this.TweenContainer.AddThemeConstantOverride("margin_top", 700);
        this.TweenContainer.Modulate = new Color(1, 1, 1, 0);

        this.Tween.SetParallel();
        this.Tween.TweenProperty(this.Background, "modulate", new Color(1, 1, 1, 1), 0.5f);
        this.Tween.TweenProperty(this.TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.3f);
        this.Tween.TweenProperty(this.TweenContainer, "theme_override_constants/margin_top", 0, 0.4f)
            .SetTrans(Tween.TransitionType.Back);
    }

    protected void StartDestroy()
    {
        // Kills any running entry tween so the two tweens don't drive the same properties at once.
        GlobalTweenFactory.DisposeProperly(Tween);
        this.Tween = GlobalTweenFactory.Create();

        this.Tween.SetParallel();
        this.Tween.TweenProperty(this.Background, "modulate", new Color(1, 1, 1, 0), 0.5f);
        this.Tween.TweenProperty(this.TweenContainer, "modulate", new Color(1, 1, 1, 0), 0.3f);
        this.Tween.TweenProperty(this.TweenContainer, "theme_override_constants/margin_top", 700, 0.4f)
            .SetTrans(Tween.TransitionType.Back);
        // Leaving parallel mode makes the callback wait for the whole group, which means the
        // longest step of 0.5 s.
        this.Tween.SetParallel(false);
        this.Tween.TweenCallback(Callable.From(Destroy));

        // While the exit animation runs, Back presses reach the previous handler instead of
        // restarting the exit.
        GlobalInputManager.SetInputHandler(this.PreviousInputHandler);

        this.EmitSignal(SignalName.Closed);
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        this.QueueFree();
    }
}
