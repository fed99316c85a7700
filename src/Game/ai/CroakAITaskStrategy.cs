/*
 * Produces a croak task with a random utility score, independent of the frog's stats, and reports
 * it through CalculationCompleted.
 */
using Godot;
using System;
using ZallaRo;
using Game.scenes.@global;

namespace Game.ai;

public partial class CroakAITaskStrategy : AITaskStrategy
{
	private scenes.entities.FrogEntity FrogEntity;

	private AITaskData TaskData;

	private Random Random = new Random();

	public override void Initialize(Node2D entity, AITaskData taskData)
	{
		FrogEntity = entity as scenes.entities.FrogEntity;

		TaskData = taskData;
	}

	public override void CalculateUtilityScore()
	{
		// Random.Next(90) gives 0 to 89, so a croak never scores 90 or more.
		var chance = Random.Next(90);

		EmitSignal(SignalName.CalculationCompleted, new CroakAITask() { Strategy = this, UtilityScore = chance, TaskData = TaskData });
	}
    
}
