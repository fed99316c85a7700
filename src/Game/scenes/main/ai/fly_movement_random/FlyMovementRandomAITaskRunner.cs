/*
 * Moves a fly in an endless loop of random hops: each hop picks a point within 500 units of the
 * fly's starting position on each axis, flips the sprite toward it, and tweens the position there
 * over 2.15 seconds, and the tween's end callback starts the next hop. Destroy and ForceStop
 * dispose the current tween so that no further hop is scheduled.
 */
using Godot;
using Game.scenes.main.entities;
using ZallaRo;


namespace Game.scenes.main.ai.fly_movement_random;

public partial class FlyMovementRandomAITaskRunner : AITaskRunner
{
	private FlyMovementRandomAITask Task;
	private FroggyModeFlyEntity FlyEntity;
	private Tween Tween;
	private System.Random Random = new System.Random();

	public override void Initialize(AITask task, Node2D entity)
	{
		Task = (FlyMovementRandomAITask) task;
		FlyEntity = (FroggyModeFlyEntity) entity;
	}
	public override void _Ready()
	{
		PerformTask();
	}

	private void PerformTask()
	{
		int targetX = Random.Next(-500, 500);
		int targetY = Random.Next(-500, 500);
		Vector2 Destination = FlyEntity.StartingPosition + new Vector2(targetX, targetY);
		
		FaceTowardsDirection(FlyEntity.GlobalPosition.DirectionTo(Destination));
		GlobalTweenFactory.DisposeProperly(Tween);
		Tween = GlobalTweenFactory.Create();
		Tween.TweenProperty(FlyEntity, "position", Destination, 2.15f).SetTrans(Tween.TransitionType.Circ);
		Tween.TweenCallback(Callable.From(MovementComplete));
	}

	private void MovementComplete()
	{
		GlobalTweenFactory.DisposeProperly(Tween);
		// Ends the loop once the fly has been freed, because the next hop would read and move it.
		if (!GodotObject.IsInstanceValid(FlyEntity)) return;
		PerformTask();
	}

	private void FaceTowardsDirection(Vector2 velocity)
	{
		if (velocity.X > 0)
		{
			FlyEntity.Sprite2D.Scale = new Vector2(1, 1);
		}
		else
		{
			FlyEntity.Sprite2D.Scale = new Vector2(-1, 1);
		}
	}

	public override void Destroy()
	{
		GlobalTweenFactory.DisposeProperly(Tween);
		QueueFree();
	}

	public override void ForceStop()
	{
		GlobalTweenFactory.DisposeProperly(Tween);
		QueueFree();
	}
}
