/*
 * Moves a frog each physics frame: gravity accumulates into the shared velocity component,
 * velocity is zeroed while on a jumpable surface, and jumps replace velocity and notify collision
 * state.
 */
using Godot;
using GodotUtilities;
using Game.scenes.entities;

namespace Game.scenes.components;

public partial class FrogMovementComponent : Node
{
    [Export]
    private FrogEntity FrogEntity;
    
    [Export]
    private VelocityComponent VelocityComponent;
    
    [Export]
    private FrogCollisionStateComponent FrogCollisionStateComponent;
    
    private bool JustHitWall = false;
    private bool JustHitCeiling = false;
    
    public float Gravity;

    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }

    public void Jump(JumpDirection direction, Vector2 velocity)
    {
        VelocityComponent.Velocity = velocity;
        
        FrogCollisionStateComponent.JustJumped();
    }
    
    public override void _PhysicsProcess(double delta)
    {
        Vector2 velocity = VelocityComponent.Velocity;
        // Gravity is per second squared, so 980 at delta 1/60 adds about 16.3 per frame.
        velocity.Y += Gravity * (float)delta;

        if (FrogCollisionStateComponent.IsOnJumpableSurface())
        {
            // Also discards the gravity just added, so a landed frog stays still until Jump.
            velocity = Vector2.Zero;
        }
        
        VelocityComponent.Velocity = velocity;
        VelocityComponent.MoveCharacterBody(FrogEntity);
    }
    
    public FrogMovementComponent()
    {
        Gravity = (float)ProjectSettings.GetSetting("physics/2d/default_gravity");
    }
}
