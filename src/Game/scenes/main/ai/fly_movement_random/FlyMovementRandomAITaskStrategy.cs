/*
 * Always offers a random-flight task for its fly with a fixed utility score of 100, emitting it
 * through CalculationCompleted as soon as a score is requested.
 */
using Game.scenes.main.entities;
using Godot;
using ZallaRo;

namespace Game.scenes.main.ai.fly_movement_random;

public partial class FlyMovementRandomAITaskStrategy : AITaskStrategy
{
	private FroggyModeFlyEntity FlyEntity;
	private AITaskData TaskData;
	
	public override void Initialize(Node2D entity, AITaskData taskData)
	{
		FlyEntity = (FroggyModeFlyEntity) entity;
		TaskData = taskData;
	}
	
	public override void CalculateUtilityScore()
	{
		EmitSignal(SignalName.CalculationCompleted, new FlyMovementRandomAITask()
		{
			Strategy = this,
			UtilityScore = 100f,
			TaskData = TaskData,
		});
	}
}
