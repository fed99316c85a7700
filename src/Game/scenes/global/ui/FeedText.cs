using Godot;
using ZallaRo;

namespace Game.scenes.global.ui;
public partial class FeedText : RichTextLabel
{
    Tween Tween;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        PopIn();
    }
    /// <summary>
    /// Fade and reveal run together for 0.3 s, then removal starts 5 s later, so the text stays
    /// readable about 5.3 s.
    /// </summary>
    void PopIn()
    {
        Modulate = new Color(1, 1, 1, 0);
        VisibleRatio = 0f;
        // Any earlier tween is disposed before the field is replaced.
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel();
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 0.3f).SetTrans(Tween.TransitionType.Quart);
        Tween.TweenProperty(this, "visible_ratio", 1, 0.3f);
        // Switching back to sequential makes the callback wait for both parallel tracks to finish.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(StartDestroy)).SetDelay(5); //Callable is a action but it runs on the main thread and not from the off thread.
    }
    void StartDestroy()
    {
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel();
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 0f), 0.3f);
        Tween.TweenProperty(this, "visible_ratio", 0, 0.3f);
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));
    }
    void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
}
