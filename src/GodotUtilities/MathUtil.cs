/*
 * Holds a shared random generator, randomized at type load unless replaced by a seeded one, and a
 * frame-rate-independent lerp weight.
 */
using Godot;

namespace GodotUtilities;

public static class MathUtil
{
    public static RandomNumberGenerator RNG { get; private set; } = new RandomNumberGenerator();

    static MathUtil()
    {
        MathUtil.RNG.Randomize();
    }

    public static float DeltaLerp(float smoothing, float delta)
    {
        // With smoothing 0.1 and delta 1, the weight is 1 - 0.1 = 0.9.
        return 1- Mathf.Pow(smoothing,delta);
    }

    public static void SeedRandomNumberGenerator(ulong seed)
    {
        MathUtil.RNG = new RandomNumberGenerator()
        {
            Seed = seed
        };
    }
}
