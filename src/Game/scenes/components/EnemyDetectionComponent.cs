/*
 * Tracks the FlyEntity areas overlapping this Area2D, keyed by instance id, and recomputes the
 * nearest one every frame. Overlap signals add and remove entries, and _Process emits a change
 * signal when the nearest differs from the previous frame. Callers can read the target position, a
 * look direction or a random member, and StopDetecting and StartDetecting switch detection off and
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Godot.Bridge;
using GodotUtilities;
using Steamworks;

namespace Game.scenes.components;

public partial class EnemyDetectionComponent : Area2D
{
    [Signal]
    public delegate void ClosestHittableEnemyChangedEventHandler(scenes.entities.FlyEntity hittableEnemy);

    [Signal]
    public delegate void NoMoreHittableEnemiesInRangeEventHandler();

    
    [Node] private CollisionShape2D CollisionShape2D;
    

    public scenes.entities.FlyEntity ClosestHittableEnemy;
    public Vector2 ClosestEnemyLocation;

    /// <summary>
    /// Keyed by Godot instance id, so an area that enters again without leaving is not stored
    /// twice.
    /// </summary>
    private Dictionary<ulong, scenes.entities.FlyEntity> CurrentHittableEnemiesInRange = new();

    private Random Random = new();

    public override void _Ready()
    {
        this.WireNodes();

        AreaEntered += EnemyWithinRange;
        AreaExited += EnemyLeftRange;
    }

    public override void _Process(double delta)
    {
        CalculateClosestEnemy();
    }

    public bool HasEnemyInRange()
    {
        return CurrentHittableEnemiesInRange.Count > 0;
    }

    public Vector2? GetRandomEnemyPosition()
    {
        if (!HasEnemyInRange())
        {
            return null;
        }

        return CurrentHittableEnemiesInRange.Values.ToList()[Random.Next(CurrentHittableEnemiesInRange.Count)]
            .GlobalPosition;
    }

    private void CalculateClosestEnemy()
    {
        // While the set is empty, this signal fires on every frame rather than once, and the
        // cached target is cleared.
        if (CurrentHittableEnemiesInRange.Count == 0)
        {
            EmitSignal(SignalName.NoMoreHittableEnemiesInRange);

            ClosestHittableEnemy = null;
            return;
        }

        var previousClosest = ClosestHittableEnemy;
        // Starts the search from the first entry; because the comparison below is strict, equal
        // distances keep the earlier entry.
        ClosestHittableEnemy = CurrentHittableEnemiesInRange.FirstOrDefault().Value;

        ClosestEnemyLocation = ClosestHittableEnemy.GlobalPosition;

        foreach (var enemy in CurrentHittableEnemiesInRange.Values)
        {
            if (enemy.GlobalPosition.DistanceTo(GlobalPosition) <
                ClosestHittableEnemy.GlobalPosition.DistanceTo(GlobalPosition))
            {
                ClosestHittableEnemy = enemy;
            }
        }

        ClosestEnemyLocation = ClosestHittableEnemy.GlobalPosition;

        // A reference comparison, so the signal fires only when a different enemy becomes nearest,
        // including the first one found after an empty set.
        if (ClosestHittableEnemy != previousClosest)
        {
            EmitSignal(SignalName.ClosestHittableEnemyChanged, ClosestHittableEnemy);
        }
    }

    private void EnemyWithinRange(Node2D area)
    {
        if (CurrentHittableEnemiesInRange.ContainsKey(area.GetInstanceId()))
        {
            return;
        }
        
        // The cast throws unless each area entering this shape is a FlyEntity.
        CurrentHittableEnemiesInRange.Add(area.GetInstanceId(), (scenes.entities.FlyEntity)area);
    }

    private void EnemyLeftRange(Node2D area)
    {
        var areaInstanceId = area.GetInstanceId();

        if (CurrentHittableEnemiesInRange.ContainsKey(areaInstanceId))
        {
            CurrentHittableEnemiesInRange.Remove(areaInstanceId);
        }
    }

    public void StopDetecting()
    {
        // Deferred because collision shapes should not be toggled during physics callbacks;
        // clearing here drops targets without waiting for exit signals.
        CollisionShape2D.SetDeferred("disabled", true);
        CurrentHittableEnemiesInRange.Clear();
    }

    public void StartDetecting()
    {
        CollisionShape2D.SetDeferred("disabled", false);
    }

    public Vector2 GetLookDirection()
    {
        // Returns zero if the cached target was freed or queued for freeing since the last frame.
        if (ClosestHittableEnemy != null && IsInstanceValid(ClosestHittableEnemy) &&
            !ClosestHittableEnemy.IsQueuedForDeletion())
        {
            return (ClosestHittableEnemy.GlobalPosition - GlobalPosition).Normalized();
        }

        return Vector2.Zero;
    }
}
