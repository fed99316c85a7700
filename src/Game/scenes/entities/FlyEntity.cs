/*
 * Spawns a fly that grows its sprite in with a short bounce tween, queues each exported default AI
 * task and starts the AI, and shows the burped texture when flagged. Destroy stops the spawn tween
 * and ends the running AI task before freeing the node.
 */
using Godot;
using GodotUtilities;
using ZallaRo;

namespace Game.scenes.entities;

public partial class FlyEntity : Area2D
{
    [Node]
    public AIComponent AIComponent;
    [Node]
    public AITaskRunnerComponent AITaskRunnerComponent;
    
    [Export]
    public Godot.Collections.Array<AITaskData> DefaultTasks;

    public Vector2 StartingPosition;
    public bool Burped;

    [Node]
    public AnimationPlayer AnimationPlayer;

    [Node] private Sprite2D Sprite2D;
    private Tween Tween;
    
    private Texture2D BurpedFlyTexture = ResourceLoader.Load<Texture2D>("res://assets/flies/converted/FlyBurped.png");

    /// <summary>
    /// Binds the [Node] fields when the scene is instantiated, which is before _Ready, so
    /// AIComponent and Sprite2D are already set when _Ready uses them.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationSceneInstantiated)
            this.WireNodes();
    }

    public override void _Ready()
    {
        StartingPosition = GlobalPosition;
        PlaySpawnIn();

        foreach (var defaultTask in DefaultTasks)
        {
            this.AIComponent.AddTask(defaultTask);
        }
        AIComponent.Start();

        // Burped is checked only here, so it must be set before the fly enters the tree for the
        // texture to change.
        if (Burped)
        {
            Sprite2D.Texture = BurpedFlyTexture;
        }
    }

    private void PlaySpawnIn()
    {
        Tween = GlobalTweenFactory.Create();
        Sprite2D.Scale = Vector2.Zero;
        Tween.TweenProperty(Sprite2D, "scale", Vector2.One, 0.2f).SetTrans(Tween.TransitionType.Bounce);
    }

    public void Destroy()
    {
        GlobalTweenFactory.DisposeProperly(Tween);
        AITaskRunnerComponent.ForceEndTask();
        QueueFree();
    }
}
