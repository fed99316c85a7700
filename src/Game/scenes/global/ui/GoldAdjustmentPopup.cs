/*
 * Shows a short-lived popup that fades in while its top and right margins bounce from a top margin
 * of -65 to random offsets, then fades out and frees itself. Each stage is a tween whose final
 * callback starts the next, so the node removes itself with no outside call.
 */
using Godot;
using GodotUtilities;
using ZallaRo;
using System;

namespace Game.scenes.global.ui;
public partial class GoldAdjustmentPopup : MarginContainer
{
    /// <summary>
    /// Upper bounds are exclusive, so the top margin lands in -25..29 and the right margin in
    /// -30..59.
    /// </summary>
    Random Random = new();
    Tween Tween;
    [Node]
    public RichTextLabel Text;
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        Tween = GlobalTweenFactory.Create();

        int RandomYTo = Random.Next(-25, 30);
        int RandomXTo = Random.Next(-30, 60);
        AddThemeConstantOverride("margin_top", -65);
        Modulate = new Color(1, 1, 1, 0);

        // The fade and both margin moves run at the same time; the fade ends at 0.3s and the
        // margins at 0.4s.
        Tween.SetParallel();
        
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 1), 0.3f);
        Tween.TweenProperty(this, "theme_override_constants/margin_top", RandomYTo, 0.4f).SetTrans(Tween.TransitionType.Bounce);
        Tween.TweenProperty(this, "theme_override_constants/margin_right", RandomXTo, 0.4f).SetTrans(Tween.TransitionType.Bounce);

        // Turning parallel off makes the callback wait until all three property tweens have
        // finished.
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(StartDestroy));

    }

    protected void StartDestroy()
    {

        // The intro tween is released before the fade-out tween replaces it in the same field.
        GlobalTweenFactory.DisposeProperly(Tween);
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel();
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 0f), 0.3f);
        Tween.SetParallel(false);
        Tween.TweenCallback(Callable.From(Destroy));
    }
    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }

}
