/*
 * Offers a scream task with a random utility score from 0 to 14, which is below most scores the
 * jump strategy draws from 0 to 99. Initialize only stores the frog and the task data.
 */
using Game.scenes.components;
using Game.scenes.entities;
using Godot;
using ZallaRo;
using System;

namespace Game.ai
{
    public partial class ScreamAITaskStrategy : AITaskStrategy
    {
        private Random Random = new Random();
        private FrogEntity FrogEntity;
        private AITaskData TaskData;

        public override void Initialize(Node2D entity, AITaskData taskData)
        {
            FrogEntity = (FrogEntity)entity;
            TaskData = taskData;
        }

        public override void CalculateUtilityScore()
        {
            int UtilityScore = Random.Next(15);
            EmitSignal(SignalName.CalculationCompleted, new ScreamAITask { Strategy = this, UtilityScore = UtilityScore, TaskData = TaskData });
        }
    }
}
