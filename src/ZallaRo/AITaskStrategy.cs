using Godot;

namespace ZallaRo;

/// <summary>
/// Use to implement how a task will be chosen.
/// </summary>
public abstract partial class AITaskStrategy : Node
{
    /// <summary>
    /// Emitted once scoring ends, carrying the task that was chosen.
    /// </summary>
    [Signal] public delegate void CalculationCompletedEventHandler(AITask task);
    
    public abstract void Initialize(Node2D entity, AITaskData taskData);

    public abstract void CalculateUtilityScore();
}
