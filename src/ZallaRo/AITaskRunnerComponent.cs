using Godot;

namespace ZallaRo
{
	public partial class AITaskRunnerComponent : Node
	{
        [Export] public Node2D Entity;

        AITaskRunner CurrentAITaskRunner;
        AITask CurrentAITask;

        internal void StartTask(AITask currentAITask)
        {
            CurrentAITask = currentAITask;
            // Each task gets a fresh runner instantiated from its scene; a second StartTask before
            // the first finishes replaces the reference without unsubscribing or freeing the old
            // runner.
            AITaskRunner runner = CurrentAITaskRunner = currentAITask.TaskData.Runner.Instantiate<AITaskRunner>();
            // Subscribe before Initialize and AddChild so a runner that finishes immediately still
            // reports back; the local keeps it for AddChild after such a finish clears the field.
            CurrentAITaskRunner.TaskFinished += CurrentTaskFinished;
            CurrentAITaskRunner.Initialize(currentAITask, Entity);
            AddChild(runner);
        }

        public void ForceEndTask()
        {
            if (CurrentAITaskRunner == null)
                return;

            // Only asks the runner to stop; cleanup and TaskCompleted happen when the runner
            // raises TaskFinished.
            CurrentAITaskRunner.ForceStop();
        }

        void CurrentTaskFinished()
        {
            // Unsubscribe before Destroy so the handler cannot fire again for a discarded runner.
            CurrentAITaskRunner.TaskFinished -= CurrentTaskFinished;
            CurrentAITaskRunner.Destroy();
            CurrentAITaskRunner = null;
            CurrentAITask = null;

            EmitSignal(SignalName.TaskCompleted);
        }

        [Signal] public delegate void TaskCompletedEventHandler();
        [Signal] public delegate void TaskInterruptedEventHandler();
    }
}
