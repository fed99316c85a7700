/*
 * Popup card that presents a newly obtained frog. At scene instantiation it wires its nodes, takes
 * input handling and hooks the back button. In _Ready it fills its labels, texture and card colour
 * from GlobalDataManager lookups on Frog, then slides in. Closing through the button or the Back
 * action plays the reverse animation, returns input to the world's main input manager and emits
 * Closed at once; Destroy runs when that animation finishes.
 */
using Godot;
using GodotUtilities;
using Game.data;
using Game.scenes.global.ui.shared;

using ZallaRo;

namespace Game.scenes.global.ui.new_frog;

[Scene]
public partial class NewFrogPopup : MarginContainer, IInputHandler
{
    #region exported

    #endregion

    #region nodes
    [Node] private Button BackButton;
    [Node] private RichTextLabel FrogName;
    [Node] private RichTextLabel PackName;
    [Node] private RichTextLabel Rarity;
    [Node] private TextureRect FrogTexture;
    [Node] private BlobPanelContainer FrogCard;
    [Signal] public delegate void ClosedEventHandler();
    #endregion

    #region variables
    public FrogSaveData Frog;
    private Tween Tween;
    [Node] protected PanelContainer Background;
    [Node] protected MarginContainer TweenContainer;
    #endregion

    #region functionality
    /// <summary>
    /// Instantiation is notified before _Ready, so the [Node] fields are wired and input is claimed
    /// as soon as the scene is created, even before it enters the tree.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
            GlobalInputManager.SetInputHandler(this);
            BackButton.ButtonUp += BackButtonPressed;
        }
    }

    public override void _Ready()
    {
        // Frog must be assigned between instantiation and adding to the tree, because every lookup
        // here reads it.
        var frogData = GlobalDataManager.GetFrogDataFromFrogSave(Frog);
        FrogTexture.Texture = frogData.FrogTexture;
        var rarityData = GlobalDataManager.GetRarityByFrogSave(Frog);
        // Only EPIC and LEGENDARY get the wave effect; every other rarity is plain centred text.
        if(rarityData.Id == "EPIC" || rarityData.Id == "LEGENDARY")
        {
            Rarity.Text = "[center][wave]" + rarityData.Name + "[/wave][/center]";
        }
        else
        {
            Rarity.Text = "[center]" + rarityData.Name + "[/center]";
        }
        // Multiplying by 1.2 scales each channel, so (0.5, 0.4, 0.2) becomes (0.6, 0.48, 0.24), a
        // brighter tint than the card colour.
        Rarity.Modulate = GlobalDataManager.GetRarityByFrogSave(Frog).Color * 1.2f;
        FrogCard.ChangeColor(GlobalDataManager.GetRarityByFrogSave(Frog).Color);
        FrogName.Text = "[center]" + GlobalDataManager.GetFrogDataFromFrogSave(Frog).Name + "[/center]";
        PackName.Text = "[center]" + GlobalDataManager.GetFrogPackDataFromFrogData(GlobalDataManager.GetFrogDataFromFrogSave(Frog)).Name + "[/center]";

        this.StartDisplay();
    }

    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1f, 1f, 1f));
        this.StartDestroy();
    }

    /// <summary>
    /// The Back action closes the popup like the button but without the click explosion.
    /// </summary>
    public void HandleInputEvent(InputEvent input)
    {
        if (Input.IsActionJustReleased(InputEventType.Back.Value))
        {
            this.StartDestroy();
        }
    }

    protected void StartDisplay()
    {
        Tween = GlobalTweenFactory.Create();

        // Start state: content pushed 700 down and fully transparent, and the tween brings the
        // margin back to 0.
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1f, 1f, 1f, 0f);

        // The three tweeners run together, so the intro lasts 0.5 seconds, set by the background
        // fade.
        Tween.SetParallel();

        Tween.TweenProperty(Background, "modulate", new Color(1f, 1f, 1f, 1.0f), 0.5f);

        Tween.TweenProperty(TweenContainer, "modulate", new Color(1f, 1f, 1f, 1.0f), 0.3f);

        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);

    }

    protected void StartDestroy()
    {
        // Drops any intro tween still running so it cannot fight the exit animation.
        GlobalTweenFactory.DisposeProperly(Tween);

        Tween = GlobalTweenFactory.Create();

        Tween.SetParallel();

        Tween.TweenProperty(Background, "modulate", new Color(1f, 1f, 1f, 0f), 0.5f);

        Tween.TweenProperty(TweenContainer, "modulate", new Color(1f, 1f, 1f, 0), 0.3f);

        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.4f)
            .SetTrans(Tween.TransitionType.Quart);

        // Turning parallel off puts the callback after the whole group, so Destroy runs once the
        // longest step, 0.5 seconds, is done.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));

        // Input is handed back and Closed is emitted immediately, before the exit animation ends.
        GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);

        EmitSignal(nameof(Closed));
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        this.QueueFree();
    }
    #endregion
}
