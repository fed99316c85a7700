using Godot;
using System;
using System.Collections.Generic;
namespace ZallaRo;

public partial class AIComponent : Node
{
    // Export properties
    [Export]
    public AITaskRunnerComponent AITaskRunnerComponent;

    [Export]
    public Node2D Entity { get; set; }

    // Current state
    private Dictionary<string, AITaskStrategy> CurrentStrategies = new();
    private AITask CurrentlyDoingTask;
    private List<AITask> CurrentTasks = new();
    private bool CurrentlyCheckingTasks;
    private double CurrentTaskCheckTime;

    [Signal]
    public delegate void TasksStoppedEventHandler();

    // Time configuration
    [Export]
    public double StartTaskCheckTime = 1.0d;
    [Export]
    public double NoTaskFoundCheckTime = 1.0d;
    [Export]
    public double TimeAfterCompletingTaskToWait = 0.7d;
    [Export]
    public double TimeAfterCompletingTaskMinRandomWait = 0.0d;
    [Export]
    public double TimeAfterCompletingTaskMaxRandomWait = 1.0d;
    private bool Enabled;
    private bool WaitingToStop;

    // Random number generator for time delay
    private Random Random = new Random();

    // Start the AIComponent
    public void Start()
    {
        // Start adds a 0..1 random offset to the post-task wait, ignoring the configured min and
        // max.
        CurrentTaskCheckTime = TimeAfterCompletingTaskToWait + Random.NextDouble();
        Enabled = true;
    }

    // Stop the AIComponent forcibly
    public void StopForcably()
    {
        Enabled = false;
        AITaskRunnerComponent.ForceEndTask();
    }

    // Stop the AIComponent after the current task is completed
    public void StopAfterCurrentTask()
    {
        Enabled = false;
        // With nothing running or being scored, no completion will come to emit the signal, so it
        // is emitted immediately.
        if (CurrentlyDoingTask == null && !CurrentlyCheckingTasks)
        {
            EmitSignal(SignalName.TasksStopped);
            return;
        }
        WaitingToStop = true;
    }

    public override void _Ready()
    {
        // Connect to AITaskRunnerComponent's task completion signal
        AITaskRunnerComponent.TaskCompleted += CurrentTaskCompleted;

        CurrentTaskCheckTime = StartTaskCheckTime;
    }

    public override void _Process(double delta)
    {
        if (!Enabled)
        {
            return;
        }
        if (CurrentlyCheckingTasks)
        {
            return;
        }
        if (CurrentlyDoingTask != null)
        {
            // skip checking for a current task when the Entity is completing a task
            CurrentTaskCheckTime = 0;
            return;
        }

        // Decrement the task check timer
        CurrentTaskCheckTime -= delta;

        // Check if enough time has passed to check for tasks
        if (CurrentTaskCheckTime < 0)
        {
            // Reset before calculating so a round that finds no task waits a full interval before
            // retrying.
            CurrentTaskCheckTime = StartTaskCheckTime;
            CalculateTasks();
        }
    }

    // Called when the current task has completed
    private void CurrentTaskCompleted()
    {
        // Add random time before next task
        double rand = Random.NextDouble();
        // Scales a 0..1 random value into the min..max range; with the defaults 0.7 + 0.0..1.0
        // gives a wait of 0.7 to 1.7 seconds.
        double randTime = TimeAfterCompletingTaskMinRandomWait + (rand * (TimeAfterCompletingTaskMaxRandomWait - TimeAfterCompletingTaskMinRandomWait));
        CurrentTaskCheckTime = TimeAfterCompletingTaskToWait + randTime;

        // Clear the current task
        CurrentlyDoingTask = null;

        StopIfWaiting();
    }

    // Create a strategy instance from the task data and add it as a child
    public void AddTask(AITaskData taskData)
    {
        AITaskStrategy strategy = taskData.Strategy.Instantiate<AITaskStrategy>();
        strategy.Initialize(Entity, taskData);
        strategy.CalculationCompleted += StrategyCalculationCompleted;

        // Throws if the same Id is added twice.
        CurrentStrategies.Add(taskData.Id, strategy);
        AddChild(strategy);
    }

    // Calculate the utility score and get all tasks
    public void CalculateTasks()
    {
        if (CurrentlyCheckingTasks)
        {
            return;
        }

        // Set before scoring so _Process and repeated calls skip while results are pending; every
        // path through StartHighestUtilityTask clears it.
        CurrentlyCheckingTasks = true;
        foreach (AITask task in CurrentTasks)
        {
            // Tasks from the previous round are freed here, so a task must not be kept after the
            // next check starts unless it is the one being run.
            task.Free();
        }
        CurrentTasks.Clear();

        if (CurrentStrategies.Count == 0)
        {
            StartHighestUtilityTask();
            return;
        }

        foreach (AITaskStrategy strategy in CurrentStrategies.Values)
        {
            strategy.CalculateUtilityScore();
        }
    }

    // Called when a strategy has calculated its utility score
    private void StrategyCalculationCompleted(AITask task)
    {
        CurrentTasks.Add(task);

        // Check if all strategies have calculated their utility score
        if (CurrentTasks.Count == CurrentStrategies.Count)
        {
            StartHighestUtilityTask();
        }
    }

    // A stop asked for ends here, after the current task or a round that starts no task.
    private void StopIfWaiting()
    {
        if (WaitingToStop)
        {
            EmitSignal(SignalName.TasksStopped);
            WaitingToStop = false;
        }
    }

    private void StartHighestUtilityTask()
    {
        if (CurrentTasks.Count == 0)
        {
            CurrentlyCheckingTasks = false;
            StopIfWaiting();
            return;
        }

        // Find the task with the highest utility score
        AITask taskWithHighestUtility = CurrentTasks[0];
        // Strict comparison keeps the earliest task on ties.
        foreach (AITask task in CurrentTasks)
        {
            if (task.UtilityScore > taskWithHighestUtility.UtilityScore)
            {
                taskWithHighestUtility = task;
            }
        }

        // A best score of zero means nothing is worth doing, so checking ends and the timer,
        // already reset to StartTaskCheckTime, retries later.
        if (taskWithHighestUtility.UtilityScore == 0)
        {
            CurrentlyCheckingTasks = false;
            StopIfWaiting();
            return;
        }

        CurrentlyDoingTask = taskWithHighestUtility;
        CurrentlyCheckingTasks = false;
        AITaskRunnerComponent.StartTask(taskWithHighestUtility);
    }
}
