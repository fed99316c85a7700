/*
 * Scores the option of eating a fly. If the frog's enemy detection reports a position, it emits an
 * EatFlyAITask aimed there with a random score. Otherwise it emits a task scored -1.
 */
using Godot;
using System;
using Game.scenes.entities;
using ZallaRo;

namespace Game.ai
{
    public partial class EatFlyAITaskStrategy : AITaskStrategy
    {
        private FrogEntity FrogEntity;
        private AITaskData TaskData;
        private Random Random = new Random();

        public override void Initialize(Node2D entity, AITaskData taskData)
        {
            FrogEntity = (FrogEntity)entity;
            TaskData = taskData;
        }

        public override void CalculateUtilityScore()
        {
            Vector2? flyPosition = FrogEntity.EnemyDetectionComponent.GetRandomEnemyPosition();

            // Nothing detected
            if (flyPosition == null) {
                EmitNoUtilityScore();
                return;
            }

            // Random.Next excludes its upper bound, so the score falls between 80 and 99.
            int score = Random.Next(80, 100);
            EmitSignal(SignalName.CalculationCompleted, new EatFlyAITask { 
                Strategy = this, UtilityScore = score, TaskData = TaskData,
                FlyPosition = flyPosition.GetValueOrDefault()
            });
        }

        /// <summary>
        /// This task has a score of -1, and its FlyPosition stays at Vector2's default of zero.
        /// </summary>
        public void EmitNoUtilityScore() {
            EmitSignal(SignalName.CalculationCompleted, new EatFlyAITask { 
                Strategy = this, UtilityScore = -1, TaskData = TaskData
            });
        }
    }
}
