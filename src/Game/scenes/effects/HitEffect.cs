/*
 * Plays a one-shot hit animation and particle burst, then frees itself after a fixed two-second
 * countdown in _Process rather than on animation end.
 */
using Godot; using GodotUtilities;

namespace Game.scenes.effects;

public partial class HitEffect : Node2D
{
	[Node] private AnimationPlayer AnimationPlayer;
	[Node] private GpuParticles2D Particles;

	private double CurrentAnimationWaitTime = 0;

	public override void _Ready()
	{
		this.WireNodes();

		AnimationPlayer.Play("Hit");

		CurrentAnimationWaitTime = 2;

		Particles.Emitting = true;
	}

	public override void _Process(double delta)
	{
		CurrentAnimationWaitTime -= delta;
		// Runs once, since QueueFree removes the node.
		if (CurrentAnimationWaitTime < 0)
		{
			AnimationFinished();
		}
	}

	private void AnimationFinished()
	{
		QueueFree();
	}
}
