/*
 * Plays StreamToPlay at a random pitch as soon as the node enters the tree, then frees itself when
 * playback ends, so StreamToPlay must be set before _Ready.
 */
using Godot;

namespace Game.scenes.global.audio;

public partial class UIAudioPlayer : AudioStreamPlayer
{
    public AudioStream StreamToPlay;
    
    private System.Random Random = new();
    
    public override void _Ready()
    {
        double randomNum = Random.NextDouble();
        double min = 0.78d;
        double max = 1.1d;
        // Maps the 0 to 1 range of NextDouble linearly onto 0.78 to 1.1; for example 0.5 gives
        // 0.94.
        double pitchToSet = min + randomNum*(max - min);
        PitchScale = (float)pitchToSet;

        Stream = StreamToPlay;
        Finished += Destroy;
        Play();
    }
    
    private void Destroy()
    {
        QueueFree();
    }
}
