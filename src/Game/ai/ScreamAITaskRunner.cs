/*
 * Plays a frog's scream as an AI task. Once the node is ready, it hooks the visual component's
 * scream events and starts the animation, plays the sound when the scream starts, and reports
 * TaskFinished when it ends. Initialize must be called before the node enters the tree, because
 * _Ready uses the frog it stores.
 */
using Game.scenes.components;
using Game.scenes.entities;
using Game.scenes.@global;
using Godot;
using ZallaRo;

namespace Game.ai
{
    public partial class ScreamAITaskRunner : AITaskRunner
    {
        private ScreamAITask Task;
        private FrogEntity FrogEntity;

        public override void Initialize(AITask task, Node2D entity)
        {
            Task = (ScreamAITask)task;
            FrogEntity = (FrogEntity)entity;
        }

        public override void _Ready()
        {
            PerformTask();
        }

        private void PerformTask()
        {
            // The handlers are attached before the animation begins so that no event is missed,
            // and each one detaches itself so it runs only once.
            FrogEntity.FrogVisualComponent.ScreamFinished += ScreamFinished;
            FrogEntity.FrogVisualComponent.ScreamStarted += ScreamStarted;
            FrogEntity.FrogVisualComponent.BeginScreamAnimation();
        }

        private void ScreamStarted()
        {
            FrogEntity.FrogVisualComponent.ScreamStarted -= ScreamStarted;
            GlobalSoundManager.PlayFrogScreamSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, false);
        }

        private void ScreamFinished()
        {
            FrogEntity.FrogVisualComponent.ScreamFinished -= ScreamFinished;
            EmitSignal(SignalName.TaskFinished);
        }

        public override void Destroy()
        {
            QueueFree();
        }

        public override void ForceStop()
        {
            FrogEntity.FrogVisualComponent.ScreamStarted -= ScreamStarted;
            FrogEntity.FrogVisualComponent.ScreamFinished -= ScreamFinished;
            EmitSignal(SignalName.TaskFinished);
        }
    }
}
