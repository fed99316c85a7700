/*
 * Holds one candidate AI task with its data, utility score and strategy.
 */
using Godot;

namespace ZallaRo;

public partial class AITask : GodotObject
{
	public AITaskData TaskData;
	public float UtilityScore;
	public AITaskStrategy Strategy;
}
