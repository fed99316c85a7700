/*
 * Runs an eat-fly task as a chain of event-driven stages. First the frog's lick-open animation
 * plays, then the tongue reaches out to the fly's position while a sound plays, and then the
 * lick-close animation plays, after which TaskFinished is emitted. Each handler detaches itself
 * before it starts the next stage, so each stage responds only once per run. Initialize must
 * supply the task and the frog before _Ready, because _Ready starts the chain immediately.
 */
using Godot;
using Game.scenes.components;
using Game.scenes.entities;
using ZallaRo;
using Game.scenes.@global;

namespace Game.ai
{
    public partial class EatFlyAITaskRunner : AITaskRunner
    {
        private EatFlyAITask Task;
        private FrogEntity FrogEntity;

        public override void Initialize(AITask task, Node2D entity)
        {
            // The casts throw InvalidCastException if they are given any other task or entity
            // type.
            Task = (EatFlyAITask)task; FrogEntity = (FrogEntity)entity;
        }
        public override void _Ready()
        {
            PerformTask();
        }

        private void PerformTask()
        {
            FrogEntity.FrogVisualComponent.LickFullyOpen += LickFullyOpen;
            FrogEntity.FrogVisualComponent.BeginLickOpenAnimation(0.2f);
        }

        private void LickFullyOpen() {
            FrogEntity.FrogVisualComponent.LickFullyOpen -= LickFullyOpen;

            FrogEntity.TongueComponent.LickFinished += LickFinished;
            FrogEntity.TongueComponent.BeginLick(Task.FlyPosition, 0.3f, false);
            GlobalSoundManager.PlayTongueSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, false);
        }

        private void LickFinished() {
            FrogEntity.TongueComponent.LickFinished -= LickFinished;

            FrogEntity.FrogVisualComponent.LickClosed += EndLick;
            FrogEntity.FrogVisualComponent.BeginLickClosed();
        }

        private void EndLick() {
            FrogEntity.FrogVisualComponent.LickClosed -= EndLick;
            EmitSignal(SignalName.TaskFinished);
        }

        public override void Destroy()
        {
            QueueFree();
        }

        /// <summary>
        /// Detaching all three handlers covers whichever stage is in progress, because removing a
        /// handler that is not attached does nothing.
        /// </summary>
        public override void ForceStop() {
            FrogEntity.FrogVisualComponent.LickFullyOpen -= LickFullyOpen;
            FrogEntity.FrogVisualComponent.LickClosed -= EndLick;
            FrogEntity.TongueComponent.LickFinished -= LickFinished;

            EmitSignal(AITaskRunner.SignalName.TaskFinished);
        }
    }
}
