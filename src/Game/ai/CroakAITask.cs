using Godot;
using ZallaRo;
using Game.scenes.@global;

namespace Game.ai;

public partial class CroakAITask : AITask
{
}
