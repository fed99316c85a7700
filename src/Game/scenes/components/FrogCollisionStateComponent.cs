/*
 * Watches a CharacterBody2D's floor contact each physics tick and emits a single signal on landing
 * and on leaving the floor. JustJumped opens a short window in which the floor is ignored, so the
 * body counts as airborne right after a jump.
 */
using System;
using Godot;
using Godot.Bridge;
using GodotUtilities;
using Steamworks;

namespace Game.scenes.components;

public partial class FrogCollisionStateComponent : Node
{
    [Signal]
    public delegate void PlayerLandedOnFloorEventHandler();

    [Signal]
    public delegate void PlayerJustLeftFloorEventHandler();

    [Export]
    private CharacterBody2D PlayerCharacterBody;
    
    private bool IsCurrentlyOnFloor = false;
    private readonly double MaxJumpBuffer = 0.05;
    private double JumpBuffer = 0;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }

    public override void _Ready()
    {
        IsCurrentlyOnFloor = IsOnJumpableSurface();
    }

    public override void _PhysicsProcess(double delta)
    {
        // With a 1/60 s tick, the 0.05 s buffer keeps IsOnJumpableSurface false for about three
        // ticks.
        JumpBuffer -= delta;

        if (IsCurrentlyOnFloor && !IsOnJumpableSurface())
        {
            IsCurrentlyOnFloor = false;
            EmitSignal(SignalName.PlayerJustLeftFloor);
        }
        else if (!IsCurrentlyOnFloor && IsOnJumpableSurface())
        {
            IsCurrentlyOnFloor = true;
            EmitSignal(SignalName.PlayerLandedOnFloor);
        }
    }

    public bool IsOnJumpableSurface()
    {
        return PlayerCharacterBody.IsOnFloor() && JumpBuffer <= 0;
    }

    public float GetFloorAngle()
    {
        // A flat floor's normal (0,-1) has angle -π/2, so adding π/2 gives 0.
        return PlayerCharacterBody.GetFloorNormal().Angle() + (float)Math.PI / 2;
    }

    internal void JustJumped()
    {
        JumpBuffer = MaxJumpBuffer;
        // Cleared here, so the next tick emits no PlayerJustLeftFloor for this jump.
        IsCurrentlyOnFloor = false;
    }
}
