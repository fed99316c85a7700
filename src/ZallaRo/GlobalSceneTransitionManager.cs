/*
 * Covers a scene change with a fade overlay. DoTransition instantiates the Transition scene under
 * /root/Game, starts its fade-out and runs the caller's callback only after FadeOutComplete fires.
 * EndTransition must follow; it fades the stored overlay back in and clears the field, and the
 * overlay frees itself after fading in.
 */
using Godot;
using System;
using System.Threading.Tasks;

namespace ZallaRo
{
    public partial class GlobalSceneTransitionManager : Node
    {
        private static PackedScene TransitionResource = GD.Load<PackedScene>("res://addons/ZallaRo/Globals/SceneTransition/Transition.tscn");
        private static Transition CurrentTransition;

        private static GlobalSceneTransitionManager instance;

        [Signal]
        public delegate void CompletedEventHandler();

        public override void _Notification(int what)
        {
            if (what == NotificationSceneInstantiated)
            {
                // The static methods work through this captured instance, so the node must be
                // instantiated from a scene before they are used.
                instance = this;
            }
        }

        public async static void TransitionToScene(Action callback)
        {
            await DoTransition(callback);
        }

        private async static Task DoTransition(Action callback)
        {
            CurrentTransition = TransitionResource.Instantiate<Transition>();
            
            instance.GetNode("/root/Game").AddChild(CurrentTransition);

            CurrentTransition.FadeOut();

            await instance.ToSignal(CurrentTransition, Transition.SignalName.FadeOutComplete);

            callback();
        }

        public static void EndTransition()
        {
            CurrentTransition.FadeIn();
            CurrentTransition = null;
        }

    }
}
