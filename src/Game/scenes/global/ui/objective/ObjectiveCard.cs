using Game.data;
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.global.ui.objective;

[Scene]
public partial class ObjectiveCard : HBoxContainer {
    public ObjectiveData     ObjectiveData;
    
    [Node] private RichTextLabel  ObjectiveText;
    [Node] private TextureRect    StateTexture;
    
    private         Texture2D EmptyBox = GD.Load<Texture2D>("res://assets/ui/converted/ObjectivePendingIcon.png");
    private         Texture2D Checkmark = GD.Load<Texture2D>("res://assets/ui/converted/ObjectiveCompleteIcon.png");

    private         Tween     Tween;

    public override void _Notification(int what) {
        if ( what == NotificationSceneInstantiated ) {
            this.WireNodes();
        }
    }

    public override void _Ready() {
        PopulateCard();
    }

    /// <summary>
    /// Populate the card with information from the objective
    /// </summary>
    private void PopulateCard() {
        // The handler is never removed, so the objective keeps a reference to this card after it
        // is freed.
        ObjectiveData.Completed += MarkCompleted;
            
        ObjectiveText.Text    = ObjectiveData.Name;
        StateTexture.Texture  = EmptyBox;
    }
    
    /// <summary>
    /// Mark as completed with a checkmark and then remove after some time
    /// </summary>
    public void MarkCompleted( ObjectiveData objective ) {
        StateTexture.Texture = Checkmark;
        
        // The steps run in sequence: a 20-second delay, a 0.3-second fade to transparent, then
        // Destroy.
        Tween = GlobalTweenFactory.Create();
        Tween.SetParallel(false);
        Tween.TweenProperty(this, "modulate", new Color(1, 1, 1, 0), 0.3f).SetDelay(20);
        Tween.TweenCallback(Callable.From(Destroy));
    }

    /// <summary>
    /// Remove objective ui element from the World UI
    /// </summary>
    private void Destroy() {
        // The tween is disposed first, because the card is freed from within its callback.
        GlobalTweenFactory.DisposeProperly(Tween);
        QueueFree();
    }
}
