/*
 * Task data that holds a jump direction and a jump velocity.
 */
using Game.scenes.@global;
using Godot;
using ZallaRo;

namespace Game.ai
{
    public partial class JumpAITask: AITask
    {
        public JumpDirection JumpDirection;
        public Vector2 JumpVelocity;
    }
}
