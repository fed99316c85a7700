/*
 * Starts a particle burst when ready, then frees itself once emitting stops.
 */
using Godot;

namespace Game.scenes.global.ui
{
	public partial class ClickedExplosion : GpuParticles2D
	{
		public override void _Ready()
		{
			Emitting = true;
		}
		public override void _Process(double delta)
		{
			if (!Emitting)
			{
				QueueFree();
			}
		}
	}
}
