/*
 * Produces a burp task with a random utility score that rises with the frog's
 * BURPED_FLY_CHANCE_STAT and reports it through CalculationCompleted.
 */
using Godot;
using System;
using ZallaRo;
using Game.scenes.@global;


namespace Game.ai;

public partial class BurpAITaskStrategy : AITaskStrategy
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
		var burpChance = (20 * (FrogEntity.Stats["BURPED_FLY_CHANCE_STAT"] / 100 + 1));

		// The upper bound is exclusive: a stat of 0 gives 0 to 19, and a stat of 100 gives 20 to
		// 39.
		var chance = Random.Next((int)burpChance - 20, (int)burpChance);

		EmitSignal(SignalName.CalculationCompleted, new BurpAITask() { Strategy = this, UtilityScore = chance, TaskData = TaskData });
	}
    
}
