/*
 * Starts particle emission on entering the tree, then frees the node on the first frame Emitting
 * is false.
 */
using Godot;

namespace Game.scenes.@global.ui.pop_ups.pending_frogs;

public partial class ClickedPendingFrogExplosion : GpuParticles2D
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
