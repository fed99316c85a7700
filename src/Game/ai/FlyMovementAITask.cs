/*
 * Task data that holds the next position to move toward.
 */
using Godot;
using ZallaRo;

namespace Game.ai
{
    public partial class FlyMovementAITask : AITask
    {
        public Vector2 NextPosition;
    }
}
