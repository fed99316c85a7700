/*
 * Plays a frog's burp as an AI task. Initialize stores the frog, and _Ready starts the burp
 * animation. When the scream starts, a fly spawns at the tongue and a burp sound plays; when it
 * finishes, TaskFinished is emitted.
 */
using Godot;
using ZallaRo;
using Game.scenes.@global;


namespace Game.ai;

public partial class BurpAITaskRunner : AITaskRunner
{
	private BurpAITask Task;

	private scenes.entities.FrogEntity FrogEntity;

	public override void Initialize(AITask task, Node2D entity)
	{
		Task = task as BurpAITask;

		FrogEntity = entity as scenes.entities.FrogEntity;
	}

	public override void _Ready()
	{
		// Initialize must have run before the node enters the tree, or FrogEntity is null here.
		PerformTask();
	}

	private void PerformTask()
	{
		FrogEntity.FrogVisualComponent.ScreamFinished += ScreamFinished;
		FrogEntity.FrogVisualComponent.ScreamStarted += ScreamStarted;

		FrogEntity.FrogVisualComponent.BeginBurpAnimation();
	}

	private void ScreamStarted()
	{
		// Each handler detaches itself, so a later scream on the same component does not trigger
		// it again.
		FrogEntity.FrogVisualComponent.ScreamStarted -= ScreamStarted;


		var burpPosition = FrogEntity.TongueComponent.GlobalPosition;

		GlobalCurrentRunManager.CurrentWorld.CreateFlyAtPosition(burpPosition, true);

		GlobalSoundManager.PlayFrogBurpSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, false);
	}

	private void ScreamFinished()
	{
		FrogEntity.FrogVisualComponent.ScreamFinished -= ScreamFinished;
		EmitSignal(SignalName.TaskFinished);
	}

	public override void Destroy()
	{
		QueueFree();
	}

	public override void ForceStop()
	{
		FrogEntity.FrogVisualComponent.ScreamStarted -= ScreamStarted;
		// Removing a handler that has already detached itself does nothing, so ForceStop works at
		// any point in the burp.
		FrogEntity.FrogVisualComponent.ScreamFinished -= ScreamFinished;

		EmitSignal(SignalName.TaskFinished);
	}
}
