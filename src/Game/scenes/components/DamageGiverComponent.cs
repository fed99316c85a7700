/*
 * Area2D hitbox that, while enabled, turns overlapping areas into typed signals: HitEnemy for
 * FlyEntity and HitFroggyModeEnemy for FroggyModeFlyEntity. It starts disabled; callers toggle it
 * with StartDetecting and StopDetecting and read Amount themselves.
 */
using Godot; using GodotUtilities;
using Game.scenes.entities;
using Game.scenes.main.entities;

namespace Game.scenes.components;

public partial class DamageGiverComponent : Area2D
{
    [Node] private CollisionShape2D CollisionShape2D;

    [Signal] public delegate void HitEnemyEventHandler(FlyEntity enemy);
    [Signal] public delegate void HitFroggyModeEnemyEventHandler(FroggyModeFlyEntity enemy);

    public int Amount = 0;

    public override void _Ready()
    {
        this.WireNodes();

        // Nothing is reported until a caller runs StartDetecting.
        StopDetecting();

        AreaEntered += Hit;
    }

    private void Hit(Node2D body)
    {
        // The two checks are independent, so a node matching both types raises both signals.
        if (body is FlyEntity)
            EmitSignal(SignalName.HitEnemy, body as FlyEntity);
        if (body is FroggyModeFlyEntity)
            EmitSignal(SignalName.HitFroggyModeEnemy, body as FroggyModeFlyEntity);
    }

    public void StopDetecting()
    {
        // The change takes effect after the current frame, as Godot requires when shapes are
        // toggled during physics callbacks.
        CollisionShape2D.SetDeferred("disabled", true);
    }

    public void StartDetecting()
    {
        CollisionShape2D.SetDeferred("disabled", false);
    }
}
