using Godot;

namespace ZallaRo;

/// <summary>
/// Use to implement how a task will execute if its selected.
/// </summary>
public abstract partial class AITaskRunner : Node
{
    #region Signals

    [Signal] public delegate void TaskStartedEventHandler();
    [Signal] public delegate void TaskFinishedEventHandler();

    #endregion
    
    /// <summary>
    /// Called before the task runs, binding the runner to the chosen task and the acting entity.
    /// </summary>
    public abstract void Initialize(AITask task, Node2D entity);
    public abstract void ForceStop();
    public abstract void Destroy();
}
