/*
 * Builds a candidate jump for a frog and emits it as a JumpAITask through CalculationCompleted. It
 * draws a random utility score, a jump length and a horizontal direction that favours heading back
 * toward x = 0. The slope of the surface under the frog can then override that direction or flip
 * the vertical push. Initialize must run first, since it caches the frog, its jump strength and
 * the task data that CalculateUtilityScore reads.
 */
using Game.scenes.components;
using Game.scenes.entities;
using Game.scenes.@global;
using Godot;
using ZallaRo;
using System;

namespace Game.ai
{
    public partial class JumpAITaskStrategy : AITaskStrategy
    {
        /// <summary>
        /// Percent chance, out of the 0–99 values Random.Next(0, 100) returns, of jumping toward x
        /// = 0 rather than away from it.
        /// </summary>
        private const int JumpProbability = 70;
        private double ExtraUpMultiplier = 2;
        private Random Random = new Random();
        private readonly double MaxJumpDuration = 1.4;
        private readonly double MinJumpDuration = 0.4;
        private double JumpMultiplier;
        private FrogEntity FrogEntity;
        private AITaskData TaskData;

        public override void Initialize(Node2D entity, AITaskData taskData)
        {
            FrogEntity = (FrogEntity)entity;
            JumpMultiplier = GlobalDataManager.GetFrogDataFromFrogSave(FrogEntity.FrogSaveData).JumpStrength;
            TaskData = taskData;
        }

        public override void CalculateUtilityScore()
        {
            int UtilityScore = Random.Next(100);

            // Jump Velocity
            double JumpDuration = (Random.NextDouble() * (MaxJumpDuration - MinJumpDuration)) + MinJumpDuration;
            
            // Select Jump Direction
            float PositionX = FrogEntity.GlobalPosition.X;
            double UpMultiplier = ExtraUpMultiplier;
            JumpDirection JumpDirection;
            
            // Left of x = 0 favours Right and otherwise Left, so the frog heads back toward the
            // origin 70% of the time.
            if (PositionX < 0)
            {
                if (Random.Next(0, 100) < JumpProbability)
                {
                    JumpDirection = JumpDirection.Right;
                }
                else
                {
                    JumpDirection = JumpDirection.Left;
                }
            }
            else
            {
                if (Random.Next(0, 100) < JumpProbability)
                {
                    JumpDirection = JumpDirection.Left;
                }
                else
                {
                    JumpDirection = JumpDirection.Right;
                }
            }

            // Normal Angle
            float FrogUpRotation = Mathf.Pi;
            float JoinedArea = Mathf.Pi / 2;
            // With FrogUpRotation = Pi and JoinedArea = Pi/2, this band runs from 3Pi/4 to 5Pi/4.
            float QuarterAroundLeft = FrogUpRotation - (JoinedArea) / 2;
            float QuarterAroundBottom = FrogUpRotation + (JoinedArea) / 2;
            float QuarterAroundTop = FrogUpRotation + (JoinedArea) / 2;
            float QuarterAroundTopLeft = FrogUpRotation + 3 * JoinedArea / 2;
            float QuarterAroundTopRight = FrogUpRotation - 3 * JoinedArea / 2;
            float QuarterAroundRight = FrogUpRotation - (JoinedArea) / 2;

            // Adding Pi/2 to the normal's angle makes an upward normal (0, -1) read 0, a downward
            // one (0, 1) read Pi, a rightward one (1, 0) read Pi/2 and a leftward one (-1, 0) read
            // 3Pi/2.
            float NormalAngle = FrogEntity.GetFloorNormal().Angle() + Mathf.Pi / 2;

            if (NormalAngle >= QuarterAroundLeft && NormalAngle <= QuarterAroundBottom)
            {
                // On this band the push flips sign and shrinks, so 2 becomes -2/3 and the
                // velocity's y turns positive, pointing down in Godot's y-down space.
                UpMultiplier = -(UpMultiplier / 3);
            }
            else if (NormalAngle >= QuarterAroundTop && NormalAngle <= QuarterAroundTopLeft)
            {
                // The band from 5Pi/4 to 7Pi/4 forces Left, overriding the random choice.
                JumpDirection = JumpDirection.Left;
            }
            else if (NormalAngle >= QuarterAroundTopRight && NormalAngle <= QuarterAroundRight)
            {
                // The band from Pi/4 to 3Pi/4 forces Right.
                JumpDirection = JumpDirection.Right;
            }

            // For example, duration 0.9, strength 500 and multiplier 2 give (450, -900), where
            // negative y points up.
            Vector2 JumpVelocity = new Vector2((float)(JumpDuration * JumpMultiplier), (float)(-JumpDuration * JumpMultiplier * UpMultiplier));

            if (JumpDirection == JumpDirection.Left)
            {
                JumpVelocity = new Vector2((float)(-JumpDuration * JumpMultiplier), (float)(-JumpDuration * JumpMultiplier * UpMultiplier));
            }

            EmitSignal(SignalName.CalculationCompleted, new JumpAITask
            {
                Strategy = this,
                UtilityScore = UtilityScore,
                JumpDirection = JumpDirection,
                JumpVelocity = JumpVelocity,
                TaskData = TaskData
            });
        }
    }
}
