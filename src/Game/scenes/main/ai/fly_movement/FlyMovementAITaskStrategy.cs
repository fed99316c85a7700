/*
 * Picks a random point near the fly's starting position and offers it as a movement task with a
 * fixed utility score of 100.
 */
using System;
using Game.ai;
using Game.scenes.entities;
using Godot;
using ZallaRo;

namespace Game.scenes.main.ai.fly_movement;

public partial class FlyMovementAITaskStrategy : AITaskStrategy
{
    private Random Random = new Random();
    
    private FlyEntity FlyEntity;
    private AITaskData TaskData;
    

    public override void Initialize(Node2D entity, AITaskData taskData)
    {
        FlyEntity = (FlyEntity)entity;
        TaskData = taskData;
    }

    public override void CalculateUtilityScore()
    {
        // Random.Next excludes its upper bound, so each offset falls in -400..399. For example, a
        // start of (100,0) with x=-400 and y=399 gives (-300,399).
        int x = Random.Next(-400, 400);
        int y = Random.Next(-400, 400);

        var adjustment = new Vector2(x, y);
        Vector2 newPos = FlyEntity.StartingPosition + adjustment;
        // The task is sent out through the CalculationCompleted signal instead of being returned.
        EmitSignal(SignalName.CalculationCompleted, new FlyMovementAITask
        {
            Strategy = this,
            UtilityScore = 100,
            TaskData = TaskData,
            NextPosition = newPos
        });
    }
}
