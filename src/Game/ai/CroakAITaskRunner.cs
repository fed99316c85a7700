/*
 * Plays a frog's croak as an AI task. _Ready starts the croak animation, the croak-start event
 * plays the frog's sound and the croak-finish event emits TaskFinished. Initialize must come
 * first, or the frog is null.
 */
using Godot;
using ZallaRo;
using Game.scenes.@global;


namespace Game.ai;

public partial class CroakAITaskRunner : AITaskRunner
{
	private CroakAITask Task;

	private scenes.entities.FrogEntity FrogEntity;

	public override void Initialize(AITask task, Node2D entity)
	{
		Task = task as CroakAITask;
		FrogEntity = entity as scenes.entities.FrogEntity;
	}

	public override void _Ready()
	{
		PerformTask();
	}

	private void PerformTask()
	{
		FrogEntity.FrogVisualComponent.CroakFinished += CroakFinished;
		FrogEntity.FrogVisualComponent.CroakStarted += CroakStarted;

		FrogEntity.FrogVisualComponent.BeginCroakAnimation();
	}

	private void CroakStarted()
	{
		// Handlers detach themselves, so each one reacts only to this croak.
		FrogEntity.FrogVisualComponent.CroakStarted -= CroakStarted;

		GlobalSoundManager.PlayFrogSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, false);
	}

	private void CroakFinished()
	{
		FrogEntity.FrogVisualComponent.CroakFinished -= CroakFinished;
		EmitSignal(SignalName.TaskFinished);
	}

	public override void Destroy()
	{
		QueueFree();
	}

	public override void ForceStop()
	{
		// Both handlers are removed in case the croak was cut short; removing one that is already
		// gone does nothing.
		FrogEntity.FrogVisualComponent.CroakStarted -= CroakStarted;
		FrogEntity.FrogVisualComponent.CroakFinished -= CroakFinished;

		EmitSignal(SignalName.TaskFinished);
	}
}
