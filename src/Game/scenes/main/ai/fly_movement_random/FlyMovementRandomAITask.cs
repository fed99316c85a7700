using ZallaRo;

namespace Game.scenes.main.ai.fly_movement_random;

public partial class FlyMovementRandomAITask : AITask
{
    
}
