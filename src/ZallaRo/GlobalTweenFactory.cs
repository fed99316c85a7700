/*
 * Creates SceneTree tweens from static code through the node captured on scene instantiation, and
 * releases them by killing them and then disposing them. The two release methods differ only in
 * their guard: one acts on running tweens, the other on any tween whose object and tween state are
 * still valid.
 */
using Godot;

namespace ZallaRo
{
    public partial class GlobalTweenFactory : Node
    {
        private static GlobalTweenFactory instance;

        public override void _Notification(int what)
        {
            if (what == NotificationSceneInstantiated)
            {
                instance = this;
            }
        }

        public static Tween Create()
        {
            return instance
                .GetTree()
                .CreateTween();
        }

        public static void DisposeProperlyIfRunning(Tween tween)
        {
            if (tween != null && tween.IsRunning())
            {
                DisposeTween(tween);
            }
        }

        public static void DisposeProperly(Tween tween)
        {
            if (tween != null && GodotObject.IsInstanceValid(tween) && tween.IsValid())
            {
                DisposeTween(tween);
            }

        }

        private static void DisposeTween(Tween tween)
        {
            tween.Kill();
            tween.Dispose();
        }
    }
}
