using Godot;

namespace ZallaRo;

/// <summary>
/// Use to store all relevant data to be used by task strategies and runners when operating on any given task.
/// </summary>
public partial class AITaskData : Resource
{
    [Export] public string Id { get; set; }
    [Export] public string Name { get; set; }
    /// <summary>
    /// Scene instanced to score this task; its root must derive from AITaskStrategy.
    /// </summary>
    [Export] public PackedScene Strategy { get; set; }
    [Export] public PackedScene Runner { get; set; }
}
