/*
 * Tracks a 2D velocity that eases toward a target velocity with frame-rate-independent smoothing,
 * where targets are capped by a max speed scaled by summed percentage modifiers and a multiplier.
 * Callers run the accelerate or decelerate methods each physics step, then push the result into a
 * body, where a set VelocityOverride replaces the stored velocity without changing it.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;
using GodotUtilities;

namespace Game.scenes.components;

public partial class VelocityComponent : Node
{
    [Export] public float MaxSpeed = 100f;
    [Export] private float accelerationCoefficient = 10f;

    public Vector2 Velocity { get; set; }

    public Vector2? VelocityOverride { get; set; }

    public float SpeedMultiplier { get; set; } = 1f;
    public float AccelerationCoefficientMultiplier { get; set; } = 1f;
    private Dictionary<string, float> speedPercentModifiers = new Dictionary<string, float>();

    public float SpeedPercentModifier
    {
        // An empty modifier table sums to 0, leaving max speed unscaled.
        get { return speedPercentModifiers.Values.Sum(); }
    }

    public float AccelerationCoefficient
    {
        get { return accelerationCoefficient; }
    }
    
    public float SpeedPercent
    {
        // A zero or negative max speed divides by 1 instead, avoiding division by zero; the ratio
        // is capped at 1.
        get { return Mathf.Min(Velocity.Length() / (CalculatedMaxSpeed > 0 ? CalculatedMaxSpeed : 1), 1); }
    }
    
    public float CalculatedMaxSpeed
    {
        // Example: MaxSpeed 100, modifiers 0.2 and 0.3 summing to 0.5, multiplier 2 gives 100 ×
        // 1.5 × 2 = 300.
        get { return MaxSpeed * (1 + SpeedPercentModifier) * SpeedMultiplier; }
    }
    
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }

    public override void _Ready()
    {
        SetProcess(false);
    }

    public void AccelerateToVelocity(Vector2 velocity)
    {
        // The weight 1 − e^(−k·dt) makes easing independent of frame rate: k = 10 and dt = 1/60
        // give about 0.15, covering roughly 15% of the remaining gap per physics step.
        Velocity = Velocity.Lerp(velocity, 1.0f - Mathf.Exp(-accelerationCoefficient * AccelerationCoefficientMultiplier * (float)GetPhysicsProcessDeltaTime()));
    }

    public void AccelerateInDirection(Vector2 direction)
    {
        AccelerateToVelocity(direction * CalculatedMaxSpeed);
    }

    public Vector2 GetMaxVelocity(Vector2 direction)
    {
        return direction * CalculatedMaxSpeed;
    }
    
    public void Decelerate()
    {
        AccelerateToVelocity(Vector2.Zero);
    }
    
    public void MoveCharacterBody(CharacterBody2D body)
    {
        body.Velocity = VelocityOverride ?? Velocity;
        body.MoveAndSlide();
    }

    public void MoveRigidBody(RigidBody2D body)
    {
        body.LinearVelocity = VelocityOverride ?? Velocity;
    }
    
    public void SetDirection(Vector2 direction)
    {
        Velocity = direction * CalculatedMaxSpeed;
    }
}
