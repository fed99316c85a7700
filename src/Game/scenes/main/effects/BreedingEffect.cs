/*
 * Plays a particle burst: the particle child is wired on instantiation, then brightened and
 * started when ready.
 */
using Godot;
using GodotUtilities;

namespace Game.scenes.main.effects;

public partial class BreedingEffect : Node2D
{
	[Node] private GpuParticles2D Particles = null!;

	public override void _Notification(int what)
	{
		if(what != NotificationSceneInstantiated) return;
		this.WireNodes();
	}

	public override void _Ready() {
		Particles.Modulate *= 1.4f;
		Particles.Emitting = true;
	}
}
