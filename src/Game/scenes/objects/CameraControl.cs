/*
 * Moves a camera rig onto a followed node every frame and animates the child camera's zoom between
 * two fixed levels over 0.4 seconds.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.objects;

public partial class CameraControl : Node2D
{
    [Node]
    public Camera2D GameCamera;

    private Tween ZoomTween;
    private Node2D NodeToFollow { set; get; }

    public override void _Notification(int what)
    {
        if (what == NotificationReady)
            this.WireNodes();
    }

    public override void _Process(double delta)
    {
        if (NodeToFollow != null)
        {
            GlobalPosition = NodeToFollow.GlobalPosition;
        }
    }

    public void SetNodeToFollow(Node2D node)
    {
        NodeToFollow = node;
    }

    public void SetZoomLevelClose()
    {
        // Any zoom tween still running is disposed first, so a new call replaces it rather than
        // competing with it over the zoom property.
        GlobalTweenFactory.DisposeProperlyIfRunning(ZoomTween);
        ZoomTween = GlobalTweenFactory.Create();
        ZoomTween.TweenProperty(GameCamera, "zoom", new Vector2(0.7f, 0.7f), 0.4f).SetTrans(Tween.TransitionType.Linear);
    }
    
    public void SetZoomLevelNormal()
    {
        // The rig snaps to the origin, but while a node is still being followed, the next _Process
        // moves it back onto that node.
        GlobalPosition = Vector2.Zero;
        GlobalTweenFactory.DisposeProperlyIfRunning(ZoomTween);
        ZoomTween = GlobalTweenFactory.Create();
        ZoomTween.TweenProperty(GameCamera, "zoom", new Vector2(0.5f, 0.5f), 0.4f).SetTrans(Tween.TransitionType.Linear);
    }
}
