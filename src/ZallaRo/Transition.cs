/*
 * A CanvasLayer overlay that plays fade animations and reports their end through signals. FadeOut
 * emits FadeOutComplete when its animation finishes. FadeIn emits FadeInComplete and then queues
 * the node for deletion, so one instance serves a single out-and-in cycle.
 */
using System;
using System.Threading.Tasks;

using Godot;

using GodotUtilities;

namespace ZallaRo
{
    public partial class Transition : CanvasLayer
    {
        private const string ANIM_FADEOUT = "FadeOut";
        private const string ANIM_FADEIN = "FadeIn";

        [Node]
        private AnimationPlayer AnimationPlayer;

        [Signal]
        public delegate void FadeOutCompleteEventHandler();

        [Signal]
        public delegate void FadeInCompleteEventHandler();

        public override void _EnterTree()
        {
            // Fills the [Node]-marked AnimationPlayer field from the scene's children. Because
            // this runs on entering the tree, fades must start only after the node has been added.
            this.WireNodes();
        }

    	public async Task FadeOut()
        {
            AnimationPlayer.Play(ANIM_FADEOUT);

            await ToSignal(AnimationPlayer, AnimationPlayer.SignalName.AnimationFinished);

            EmitFadeOutComplete();
        }

        public async void FadeIn()
        {
            AnimationPlayer.Play(ANIM_FADEIN);

            await ToSignal(AnimationPlayer, AnimationPlayer.SignalName.AnimationFinished);

            AnimationPlayer.Play(ANIM_FADEIN);

            EmitFadeInComplete();
            QueueFree();
        }

        protected void EmitFadeOutComplete()
        {
            this.EmitSignal(SignalName.FadeOutComplete);
        }

        protected void EmitFadeInComplete()
        {
            this.EmitSignal(SignalName.FadeInComplete);
        }
    }
}
