using Game.scenes.components;
using Game.scenes.@global;
using Godot;
using ZallaRo;

namespace Game.ai
{
    public partial class ScreamAITask : AITask
    {
    }
}
