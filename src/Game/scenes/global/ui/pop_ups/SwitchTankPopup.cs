/*
 * Shows a popup listing one SwitchTankOption for each tank the current save has unlocked, animated
 * in and out like the stat popup. On _Ready it fills TankHolder first, then starts the entry
 * tween, and it is the active input handler while open. StartDestroy is public, and each option
 * holds a reference back to this popup. Closing returns input to the main game input manager,
 * emits Closed immediately and frees the node once the exit tween completes.
 */
using Game.data;
using Game.scenes.global.ui.pop_ups.switch_tank;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.pop_ups;

public partial class SwitchTankPopup : MarginContainer, IInputHandler
{
    [Signal]
    public delegate void ClosedEventHandler();
    
    /// <summary>
    /// Loaded when each popup instance is created; PopulateValues instantiates it once per unlocked
    /// tank.
    /// </summary>
    private PackedScene SwitchTankOptionScene = ResourceLoader.Load<PackedScene>("res://scenes/global/ui/pop-ups/switch-tank/SwitchTankOption.tscn");
    
    [Node]
    private Button BackButton;

    [Node]
    private HBoxContainer TankHolder;
    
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
        }
    }
    
    private void BackButtonPressed()
    {
        GlobalCurrentRunManager.UI.SpawnClickExplosionAtMouse(new Color(1,1,1));
        StartDestroy();
    }
    
    public override void _Ready()
    {
        PopulateValues();
        StartDisplay();
    }
    
    private void PopulateValues()
    {
        // Walks every tank definition and skips those whose Id is marked false in the save's
        // TanksUnlocked, so the options follow the order of TankDataRaw.Values.
        foreach (TankData value in GlobalDataManager.TankDataRaw.Values)
        {
            if (GlobalCurrentRunManager.SaveData.TanksUnlocked[value.Id])
            {
                SwitchTankOption option = SwitchTankOptionScene.Instantiate<SwitchTankOption>();
                option.TankData = value;
                option.SwitchTanksPopup = this;
                TankHolder.AddChild(option);
            }
        }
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
        TweenContainer.AddThemeConstantOverride("margin_top", 700);
        TweenContainer.Modulate = new Color(1,1,1, 0);
        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1,1,1,1), 0.50f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,1), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 0, 0.40f).SetTrans(Tween.TransitionType.Quart);
    }

    public void StartDestroy()
    {
        
        // Disposes the entry tween, which may still be running, so it cannot keep animating
        // against the exit tween built next.
        GlobalTweenFactory.DisposeProperly(Tween);
        
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel();
        Tween.TweenProperty(Background, "modulate", new Color(1,1,1,0), 0.50f);
        Tween.TweenProperty(TweenContainer, "modulate", new Color(1,1,1,0), 0.30f);
        Tween.TweenProperty(TweenContainer, "theme_override_constants/margin_top", 700, 0.40f).SetTrans(Tween.TransitionType.Quart);
       
        
        Tween.SetParallel(false);
        // Runs only after all three exit tweens finish, because parallel mode was switched off
        // just before.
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
