/*
 * Makes a frog do one jump in event-driven stages: the crouch animation, then the launch with its
 * sound, then the landing, which finishes the task. Each handler unsubscribes itself before the
 * next stage, so it runs once per jump.
 */
using System.Threading.Tasks;
using Game.ai;
using Game.scenes.entities;
using Game.scenes.@global;
using Godot;
using ZallaRo;

namespace Game.scenes.main.ai.jump;

public partial class JumpAITaskRunner : AITaskRunner
{
    private JumpAITask Task;
    private FrogEntity FrogEntity;

    public override void Initialize(AITask task, Node2D entity)
    {
        Task = (JumpAITask)task;
        FrogEntity = (FrogEntity)entity;
    }

    public override void _Ready()
    {
        PerformTask();
    }

    private void PerformTask()
    {
        // The handler is attached before the animation starts, so it is in place before the
        // animation can raise the event.
        FrogEntity.FrogVisualComponent.JumpFullyCroached += CroachComplete;
        FrogEntity.FrogVisualComponent.BeginJumpAnimation();
    }

    private void CroachComplete()
    {
        FrogEntity.FrogVisualComponent.JumpFullyCroached -= CroachComplete;

        // The landing handler is attached before the jump is invoked, so it is already listening
        // when the frog takes off.
        FrogEntity.FrogCollisionStateComponent.PlayerLandedOnFloor += Landed;
        
        GlobalSoundManager.PlayFrogJumpSound(FrogEntity.FrogSaveData,FrogEntity.GlobalPosition, false);
        FrogEntity.InvokeJump(Task.JumpDirection, Task.JumpVelocity);
    }

    private void Landed()
    {
        FrogEntity.FrogCollisionStateComponent.PlayerLandedOnFloor -= Landed;
        
        EmitSignal(SignalName.TaskFinished);
    }

    public override void Destroy()
    {
        QueueFree();
    }

    /// <summary>
    /// Removes both handlers, whatever stage the jump reached, and still emits TaskFinished. Unlike
    /// Destroy, it does not free the node.
    /// </summary>
    public override void ForceStop()
    {
        FrogEntity.FrogVisualComponent.JumpFullyCroached -= CroachComplete;
        FrogEntity.FrogCollisionStateComponent.PlayerLandedOnFloor -= Landed;
        EmitSignal(SignalName.TaskFinished);
    }
}
