/*
 * Plays its 2D stream on entering the tree, waits 0.3 seconds after it finishes, then emits
 * Completed and frees itself.
 */
using Godot;
using ZallaRo;

namespace Game.scenes.global.audio.frog;

public partial class FrogAudioPlayer : AudioStreamPlayer2D
{
    [Signal]
    public delegate void CompletedEventHandler();
    
    public override void _Ready()
    {
        Finished += StartDestroy;
        Play();
    }
    
    private SceneTreeTimer Timer;
    
    private void StartDestroy()
    {
        // The timer is kept in a field so that Destroy can hand it to DisposeProperly.
        Timer = GlobalTimerFactory.CreateTimer(0.3f);
        Timer.Timeout += Destroy;
    }
    
    private void Destroy()
    {
        GlobalTimerFactory.DisposeProperly(Timer);
        EmitSignal(SignalName.Completed);
        QueueFree();
    }
}
