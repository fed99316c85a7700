/*
 * Gives static code access to SceneTree timers through the node captured when it is instantiated
 * from a scene. DisposeProperly releases a timer only when it is non-null and its object is still
 * valid, which skips timers that were already freed.
 */
using Godot;

namespace ZallaRo
{
    public partial class GlobalTimerFactory : Node
    {
        
        private static GlobalTimerFactory instance;

        public override void _Notification(int what)
        {
            if (what == NotificationSceneInstantiated)
            {
                instance = this;
            }
        }

        public static SceneTreeTimer CreateTimer(float seconds)
        {
            return instance
                .GetTree()
                .CreateTimer(seconds);
        }

        public static void DisposeProperly(SceneTreeTimer timer)
        {
            if (timer != null && GodotObject.IsInstanceValid(timer))
            {
                timer.Dispose();
            } 
        }
    }
}
