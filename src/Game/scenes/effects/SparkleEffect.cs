/*
 * Tints and sizes a sparkle particle effect by item quality. Nodes are wired at scene
 * instantiation, before _Ready, so Setup, SetupGolden or SetupDiamond can run before the node
 * enters the tree. _Ready then starts emission at 45% of the configured particle amount.
 */
using Godot; using GodotUtilities;
using Godot.Collections;
using Game.data;
using Array = Godot.Collections.Array;

namespace Game.scenes.effects;

public partial class SparkleEffect : Node2D
{
	[Node] private GpuParticles2D Particles;

	private Color Epic = new Color("ffffff");
    private Color Rare = new Color("ffffff");
    private Color Golden = new Color("eae178");
    private Color Diamond = new Color("9bd4c3");

	public override void _Notification(int what)
	{
		if (what == NotificationSceneInstantiated)
		{
			this.WireNodes();
		}
	}

    public void Setup(QualityData quality)
    {
        if (quality.Id == "RARE")
        {
            Particles.Modulate = Rare;
            Particles.Amount = 3;
        }
        else if (quality.Id == "EPIC")
        {
            Particles.Modulate = Epic * 1.1f;
        }
        else
        {
            // Any quality other than RARE or EPIC removes the effect entirely.
            QueueFree();
        }
    }

	public void SetupGolden()
    {
        Particles.Modulate = Golden * 1.1f;
		Particles.Amount = 2;
    }

	public void SetupDiamond()
	{
        Particles.Modulate = Diamond * 1.1f;
		Particles.Amount = 2;
    }

	public override void _Ready()
	{
		Particles.Emitting = true;
		SetParticleAmount(0.45f);
	}

	public void SetParticleAmount(float amount)
	{
		// A fraction of Amount, from 0 to 1.
		Particles.AmountRatio = amount;
	}
}
