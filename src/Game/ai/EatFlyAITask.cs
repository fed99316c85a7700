/*
 * Task data that carries the position of the fly to eat.
 */
using Godot;
using ZallaRo;

namespace Game.ai
{
    public partial class EatFlyAITask : AITask
    {
        public Vector2 FlyPosition;
    }
}
