/*
 * Spawns a fly that pops in by tweening its sprite's scale from zero to one with a bounce, then
 * loads its exported default tasks into the AI and starts it. It frees itself when killed or when
 * the run manager raises FroggyModeEnded, and both paths go through Destroy.
 */
using Godot;
using GodotUtilities;
using Game.scenes.global;
using ZallaRo;

namespace Game.scenes.main.entities;

public partial class FroggyModeFlyEntity : Area2D
{
	[Signal] public delegate void DiedEventHandler();
	
	[Node] public AIComponent AIComponent;
	[Node] public AITaskRunnerComponent AITaskRunnerComponent;

	[Export]
	public Godot.Collections.Array<AITaskData> DefaultTasks;
	
	public Vector2 StartingPosition;
	
	[Node] public AnimationPlayer AnimationPlayer;
	[Node] public Sprite2D Sprite2D;

	private Tween Tween;

	public override void _Notification(int what) {
		if (what == NotificationSceneInstantiated) {
			this.WireNodes();
			GlobalCurrentRunManager.Instance.FroggyModeEnded += FroggyModeEnded;
		}
	}

	private void FroggyModeEnded() {
		Destroy();
	}

	public override void _Ready() {
		StartingPosition = GlobalPosition;
		
		PlaySpawnIn();
		foreach (AITaskData aiTask in DefaultTasks) {
			AIComponent.AddTask(aiTask);
		}
		AIComponent.Start();
	}


	public void Kill() {
		// Listeners receive Died before the node is queued for freeing.
		EmitSignal(SignalName.Died);
		Destroy();
	}

	void PlaySpawnIn() {
		Tween = GlobalTweenFactory.Create();
		Sprite2D.Scale = Vector2.Zero;
		Tween.TweenProperty(Sprite2D, "scale", Vector2.One, 0.2f)
			.SetTrans(Godot.Tween.TransitionType.Bounce);
	}
	
	public void Destroy() {
		// Removes the handler added at instantiation and ends any running task before the node is
		// queued for freeing.
		GlobalCurrentRunManager.Instance.FroggyModeEnded -= FroggyModeEnded;
		AITaskRunnerComponent.ForceEndTask();
		QueueFree();
	}
}
