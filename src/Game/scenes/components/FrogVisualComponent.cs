/*
 * Drives a frog's on-screen look by swapping frames on the Main sprite and tweening its scale,
 * horizontal facing and shader shine. Callers start an animation with a Begin method, and the
 * tween's callbacks emit signals at its key points so callers can time gameplay to them. SetScale
 * should run before any animation, because every squash and stretch target is computed from
 * DefaultScale. Croak, scream and burp share one tween slot, so starting one of them cancels
 * whichever of them is still running; jump and lick each have their own slot.
 */
using Godot;
using GodotUtilities;
using ZallaRo;
using System;

namespace Game.scenes.components;
public partial class FrogVisualComponent : CanvasGroup
{
    [Signal]
    public delegate void JumpFullyCroachedEventHandler();
    [Signal]
    public delegate void CroakFinishedEventHandler();
    [Signal]
    public delegate void CroakStartedEventHandler();
    [Signal]
    public delegate void LickFullyOpenEventHandler();
    [Signal]
    public delegate void LickClosedEventHandler();
    [Signal]
    public delegate void ScreamFinishedEventHandler();
    [Signal]
    public delegate void ScreamStartedEventHandler();

    /// <summary>
    /// Must be assigned in the editor, because _Ready subscribes to its landing event and the jump
    /// and landing code reads floor state from it.
    /// </summary>
    [Export]
    public FrogCollisionStateComponent FrogCollisionStateComponent;
    Tween JumpTween;
    Tween CroakTween;
    Tween LickTween;
    Tween ShineTween;
    [Node("VisualHolder/Main")]
    Sprite2D Main;
    [Node]
    Node2D VisualHolder;
    /// <summary>
    /// Base scale for all tweens; it stays Vector2.Zero until SetScale is called.
    /// </summary>
    Vector2 DefaultScale;
    JumpDirection CharacterDirection = JumpDirection.Right;
    public override void _Notification(int what)
    {
        // Fills the [Node]-marked fields as soon as the scene is instantiated, so Main and
        // VisualHolder are set before _Ready or any public method uses them.
        if (what == NotificationSceneInstantiated)
        {
            this.WireNodes();
        }
    }
    public override void _Ready()
    {
        FrogCollisionStateComponent.PlayerLandedOnFloor += PlayerLandedOnFloor;
    }
    /// <summary>
    /// On landing, shows frame 0 again and tilts the whole group to match the floor angle.
    /// </summary>
    public void PlayerLandedOnFloor()
    {
        Main.Frame = 0;
        float floorAngle = FrogCollisionStateComponent.GetFloorAngle();
        Rotation = floorAngle;
    }
    /// <summary>
    /// Squashes Main over 0.75s, for example from a DefaultScale of (3,3) to (3.6, 2), since X/5 is
    /// 0.6 and -Y/3 is -1. When the squash finishes it emits JumpFullyCroached, and a caller is
    /// expected to follow with Jump.
    /// </summary>
    public void BeginJumpAnimation()
    {
        GlobalTweenFactory.DisposeProperly(JumpTween);
        JumpTween = GlobalTweenFactory.Create();
        JumpTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, -DefaultScale.Y / 3f), 0.75).SetTrans(Tween.TransitionType.Quart);
        JumpTween.TweenCallback(Callable.From(JumpFullyCroachedComplete));
    }
    public void BeginSpawnFalling()
    {
        Main.Frame = 3;
        // Next(2) returns 0 or 1, so each facing has an even chance.
        if (new Random().Next(2) == 1)
        {
            FaceTowardsDirection(JumpDirection.Left);
        }
        else
        {
            FaceTowardsDirection(JumpDirection.Right);
        }
    }
    void JumpFullyCroachedComplete()
    {
        EmitSignal(SignalName.JumpFullyCroached);
    }
    /// <summary>
    /// Springs Main back from the squash to DefaultScale in 0.2s. Because it reuses JumpTween, it
    /// cancels a crouch that is still running.
    /// </summary>
    public void Jump(JumpDirection jumpDirection)
    {
        Main.Frame = 0;
        FaceTowardsDirection(jumpDirection);
        GlobalTweenFactory.DisposeProperly(JumpTween);
        JumpTween = GlobalTweenFactory.Create();
        JumpTween.TweenProperty(Main, "scale", DefaultScale, 0.2f).SetTrans(Tween.TransitionType.Bounce);
        JumpTween.TweenCallback(Callable.From(JumpComplete));
    }
    void JumpComplete()
    {
        // Shows frame 3 if the frog is off a jumpable surface once the spring ends;
        // PlayerLandedOnFloor sets frame 0 again on landing.
        if (!FrogCollisionStateComponent.IsOnJumpableSurface())
        {
            Main.Frame = 3;
        }
        GlobalTweenFactory.DisposeProperly(JumpTween);
    }
    /// <summary>
    /// Flips the whole group by negating X scale rather than flipping the sprite, so VisualHolder's
    /// offset is mirrored too. Any direction other than Right is stored as Left.
    /// </summary>
    void FaceTowardsDirection(JumpDirection direction)
    {
        CharacterDirection = direction;
        if (CharacterDirection == JumpDirection.Right)
        {
            Scale = new Vector2(1f, 1f);
            return;
        }
        Scale = new Vector2(-1f, 1f);
        CharacterDirection = JumpDirection.Left;
    }
    /// <summary>
    /// Sequence of 0.2s squash, 0.2s return, CroakStarted with frame 1, 0.35s stretch to
    /// DefaultScale plus (X/5, Y/5), then 0.25s return, CroakFinished and frame 0, about 1.0s in
    /// total.
    /// </summary>
    internal void BeginCroakAnimation()
    {
        Main.Frame = 0;
        GlobalTweenFactory.DisposeProperly(CroakTween);
        CroakTween = GlobalTweenFactory.Create();
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, -DefaultScale.Y / 3f), 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(SetCroakAnimation));
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, DefaultScale.Y / 5f), 0.35f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.25f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(CroakComplete));
    }
    void SetCroakAnimation()
    {
        EmitSignal(SignalName.CroakStarted);
        Main.Frame = 1;
    }
    void CroakComplete()
    {
        Main.Frame = 0;
        EmitSignal(SignalName.CroakFinished);
    }
    /// <summary>
    /// Squash then return, each taking lickDuration, so the mouth-open frame 2 and LickFullyOpen
    /// come after twice that time, 0.4s by default.
    /// </summary>
    internal void BeginLickOpenAnimation(float lickDuration = 0.2f)
    {
        GlobalTweenFactory.DisposeProperly(LickTween);
        LickTween = GlobalTweenFactory.Create();
        LickTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, -DefaultScale.Y / 3f), lickDuration).SetTrans(Tween.TransitionType.Bounce);
        LickTween.TweenProperty(Main, "scale", DefaultScale, lickDuration).SetTrans(Tween.TransitionType.Quart);
        LickTween.TweenCallback(Callable.From(LickOpenComplete));
    }
    void LickOpenComplete()
    {
        Main.Frame = 2;
        EmitSignal(SignalName.LickFullyOpen);
    }
    /// <summary>
    /// Closes the lick at once, without a tween.
    /// </summary>
    internal void BeginLickClosed()
    {
        Main.Frame = 0;
        EmitSignal(SignalName.LickClosed);
    }
    internal void BeginScreamAnimation()
    {
        Main.Frame = 0;
        GlobalTweenFactory.DisposeProperly(CroakTween);
        CroakTween = GlobalTweenFactory.Create();
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, -DefaultScale.Y / 3f), 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(SetScreamAnimation));
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, DefaultScale.Y / 5f), 0.35f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.25f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(ScreamComplete));
    }
    /// <summary>
    /// Same timing as the scream, but it shows frame 1 during the first half and emits the scream
    /// signals.
    /// </summary>
    internal void BeginBurpAnimation()
    {
        Main.Frame = 1;
        GlobalTweenFactory.DisposeProperly(CroakTween);
        CroakTween = GlobalTweenFactory.Create();
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, -DefaultScale.Y / 3f), 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.2f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(SetScreamAnimation));
        CroakTween.TweenProperty(Main, "scale", DefaultScale + new Vector2(DefaultScale.X / 5f, DefaultScale.Y / 5f), 0.35f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenProperty(Main, "scale", DefaultScale, 0.25f).SetTrans(Tween.TransitionType.Bounce);
        CroakTween.TweenCallback(Callable.From(ScreamComplete));
    }
    void SetScreamAnimation()
    {
        EmitSignal(SignalName.ScreamStarted);
        Main.Frame = 2;
    }
    void ScreamComplete()
    {
        Main.Frame = 0;
        EmitSignal(SignalName.ScreamFinished);
    }
    internal void AddTexture(Texture2D frogTexture)
    {
        Main.Texture = frogTexture;
    }
    internal void SetScale(Vector2 scale)
    {
        DefaultScale = scale;
        Main.Scale = DefaultScale;
    }
    /// <summary>
    /// The offset goes on the holder and Main is reset to zero, so the sprite's position does not
    /// add to it.
    /// </summary>
    public void SetTextureOffset(Vector2 textureOffset)
    {
        VisualHolder.Position = textureOffset;
        Main.Position = Vector2.Zero;
    }
    /// <summary>
    /// Stops all four tweens.
    /// </summary>
    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(CroakTween);
        GlobalTweenFactory.DisposeProperly(JumpTween);
        GlobalTweenFactory.DisposeProperly(LickTween);
        GlobalTweenFactory.DisposeProperly(ShineTween);
    }
    public void AddShine()
    {
        float shineDuration = 1.5f;
        // SetLoops(0) makes the Godot tween repeat forever. Its four steps run in order (1.5s,
        // 1.125s, 1.5s, 1.125s), so each loop takes 5.25s. Main.Material must be a shader material
        // that exposes shine_progress and shine_size.
        ShineTween = GlobalTweenFactory.Create().SetLoops(0);
        ShineTween.TweenProperty(Main.Material, "shader_parameter/shine_progress", 1.0, shineDuration).SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.In);
        ShineTween.TweenProperty(Main.Material, "shader_parameter/shine_size", 0.05, shineDuration * 0.75).SetTrans(Tween.TransitionType.Cubic).SetEase(Tween.EaseType.In);
        ShineTween.TweenProperty(Main.Material, "shader_parameter/shine_progress", 0.0, shineDuration).SetTrans(Tween.TransitionType.Sine).SetEase(Tween.EaseType.Out);
        ShineTween.TweenProperty(Main.Material, "shader_parameter/shine_size", 0.05, shineDuration * 0.75).SetTrans(Tween.TransitionType.Cubic).SetEase(Tween.EaseType.Out);
    }
}
