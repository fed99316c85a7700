/*
 * Turns player input into game actions while no frog is controlled: a released tank key loads that
 * tank's world if it is unlocked, and holding the fly key emits spawn positions near the mouse at
 * a throttled rate. A separate key saves the game. The manager registers itself as the global
 * input handler on instantiation, and Active gates both the event path and the per-frame path.
 */
using System;
using Godot;
using Game.scenes.global;
using ZallaRo;

namespace Game.scenes.main.managers;

public partial class MainGameInputManager : Node2D, ZallaRo.IInputHandler
{
    [Signal] public delegate void CreateFlyPressedEventHandler(Vector2 position);
    
    public bool Active = true;
    public bool CurrentlySwitchingTanks = false;
    
    public double SpawnFlyTime = 0;
    public double SpawnFlyMaxTime = 0.15f;

    private Random Random = new Random();
    
    public override void _Notification(int what) {
        if (what == NotificationSceneInstantiated) {
            GlobalInputManager.SetInputHandler(this);
        }
    }
    
    public void HandleInputEvent(InputEvent input) {
        if (!Active) return;
        if (Input.IsActionJustReleased(InputEventType.Select.Value)) return;

        if (Input.IsActionJustReleased(InputEventType.Back.Value)) {
            var played = GlobalCurrentRunManager.CurrentControlledFrog;
        }

        if (!CurrentlySwitchingTanks && GlobalCurrentRunManager.CurrentControlledFrog == null) {
            if (Input.IsActionJustReleased(InputEventType.Tank1.Value)) {
                SwitchTank("TANK_1");
            }

            if (Input.IsActionJustReleased(InputEventType.Tank2.Value)) {
                SwitchTank("TANK_2");
            }

            if (Input.IsActionJustReleased(InputEventType.Tank3.Value)) {
                SwitchTank("TANK_3");
            }

            if (Input.IsActionJustReleased(InputEventType.Tank4.Value)) {
                SwitchTank("TANK_4");
            }   
        }
        
        if (Input.IsActionJustReleased(InputEventType.Temp1.Value)) {
            GlobalSaveManager.SaveGame();
        }
        
    }

    public override void _Process(double delta) {
        if (!Active) return;

        if (GlobalCurrentRunManager.CurrentControlledFrog != null) return;
        
        SpawnFlyTime -= delta;
        // The timer counts down every frame and is reset to SpawnFlyMaxTime on each emit, so
        // holding the key fires at most once per 0.15 s, which is about every 9 frames at 60 fps.
        if (Input.IsActionPressed(InputEventType.CreateFly.Value) && SpawnFlyTime <= 0f) {
            SpawnFlyTime = SpawnFlyMaxTime;
            // Random.Next excludes its upper bound, so each axis offset runs from -150 to 149.
            int ox = Random.Next(-150, 150);
            int oy = Random.Next(-150, 150);
            EmitSignal(SignalName.CreateFlyPressed, GetGlobalMousePosition() + new Vector2(ox, oy));
        }

        if (Input.IsActionJustReleased(InputEventType.CreateFly.Value)) {
            // Clearing the timer on release lets the next press spawn at once.
            SpawnFlyTime = 0f;
        }
    }

    private void SwitchTank(string tank) {
        if (GlobalCurrentRunManager.SaveData.TanksUnlocked[tank]) {
            // The flag stops this handler from starting another tank switch until something else
            // clears it.
            CurrentlySwitchingTanks = true;
            GetNode<Game>("/root/Game").InitWorld(tank);
        }
    }
}
