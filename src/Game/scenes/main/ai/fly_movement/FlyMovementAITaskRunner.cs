/*
 * Moves a fly to the position its task chose, using one elastic tween that lasts 1.15 seconds, and
 * plays the fly's animation at triple speed while it moves. Initialize has to run before the node
 * enters the tree, because _Ready starts the tween from the stored task and entity.
 */
using System.Threading.Tasks;
using Game.ai;
using Game.scenes.entities;
using Godot;
using ZallaRo;

namespace Game.scenes.main.ai.fly_movement;

public partial class FlyMovementAITaskRunner : AITaskRunner
{
    private FlyMovementAITask Task;
    private FlyEntity FlyEntity;
    private Tween Tween;

    public override void Initialize(AITask task, Node2D entity)
    {
        Task = (FlyMovementAITask)task;
        FlyEntity = (FlyEntity)entity;
    }

    public override void _Ready()
    {
        PerformTask();
    }

    private void PerformTask()
    {
        FlyEntity.AnimationPlayer.SpeedScale = 3;
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();
        Tween.TweenProperty(FlyEntity, "position", Task.NextPosition, 1.15f)
            .SetTrans(Tween.TransitionType.Elastic);
        // Godot runs the tweeners of one tween in sequence by default, so this callback fires only
        // after the position tween has finished.
        Tween.TweenCallback(Callable.From(MovementComplete));
    }

    private void MovementComplete()
    {
        GlobalTweenFactory.DisposeProperly(Tween);

        // The fly may be freed while the tween runs. In that case the animation speed is left as
        // it is and TaskFinished is never emitted.
        if (!IsInstanceValid(FlyEntity))
        {
            return;
        }
        
        FlyEntity.AnimationPlayer.SpeedScale = 1;
        EmitSignal(SignalName.TaskFinished);
    }

    public override void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
    
    
    /// <summary>
    /// Unlike normal completion, this never emits TaskFinished and leaves the animation speed at 3.
    /// </summary>
    public override void ForceStop()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
}
