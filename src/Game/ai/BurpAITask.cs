using Godot;
using ZallaRo;

namespace Game.ai;

public partial class BurpAITask : AITask
{
}
