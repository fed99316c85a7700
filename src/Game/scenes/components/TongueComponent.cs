/*
 * Animates a tongue that shoots from this node toward a target point and pulls back, reporting
 * hits and the end of each lick through signals. BeginLick tweens the tip outward. Either the end
 * of that tween or a hit from the tip's damage giver calls FullyExtended, which swaps in a
 * retraction tween ending in LickComplete. Licking moves the tip and keeps the middle line
 * stretched to it. One shared Tween field means a new lick or a hit disposes whatever tween was
 * running.
 */
using System.Diagnostics.CodeAnalysis;
using Godot;
using Game.scenes.@global;
using Game.scenes.entities;
using Game.scenes.main.entities;
using GodotUtilities;
using ZallaRo;

namespace  Game.scenes.components;


public partial class TongueComponent : Node2D
{
	// Signals
	[Signal] public delegate void LickFinishedEventHandler();
	[Signal] public delegate void FrogHitEnemyEventHandler(FlyEntity enemy);
	[Signal] public delegate void FroggyModeHitEnemyEventHandler(FroggyModeFlyEntity enemy);
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[Node] Sprite2D TongueStart;
	[Node] DamageGiverComponent TongueEnd;
	[Node] Line2D TongueMiddle;
	
	Tween Tween;
	Vector2 Destination;
	Vector2 Direction;
	
	
	/// <summary>
	/// When true, ordinary fly hits still emit FrogHitEnemy but do not stop the tongue, so it keeps
	/// extending through them to the destination.
	/// </summary>
	private bool IsFroggyModeLick = false;

	public override void _Notification(int what)
	{
		if (what == NotificationSceneInstantiated)
		{
			this.WireNodes();
			
			// Stays hidden until BeginLick makes it visible.
			Visible = false;
		}
	}

	public override void _Ready()
	{
		TongueEnd.HitEnemy += HitEnemy;
		TongueEnd.HitFroggyModeEnemy += HitFroggyModeEnemy;
	}

	private void HitFroggyModeEnemy(FroggyModeFlyEntity enemy)
	{
		GlobalSoundManager.PlayHitFly(enemy.GlobalPosition);
		GlobalSoundManager.PlaySold();
		TongueEnd.StopDetecting();
		EmitSignal(SignalName.FroggyModeHitEnemy, enemy);
		
		enemy.CallDeferred("Kill");
		// Passing hitSomething adds a 0.2 second pause before retraction starts.
		FullyExtended(hitSomething: true);
	}

	private void HitEnemy(FlyEntity enemy)
	{
		GlobalSoundManager.PlayHitFly(enemy.GlobalPosition);
		EmitSignal(SignalName.FrogHitEnemy, enemy);
		if (!IsFroggyModeLick)
		{
			TongueEnd.StopDetecting();
			FullyExtended(true);
		}
	}

	public void BeginLick(Vector2 destination, float duration = 0.3f, bool isFroggyModeLick = false)
	{
		Destination = destination;
		IsFroggyModeLick = isFroggyModeLick;
		Visible = true;
		TongueEnd.StartDetecting();
		Direction = (destination - GlobalPosition).Normalized();

		float rotation = Direction.Angle();
		TongueStart.GlobalRotation = rotation;
		TongueEnd.GlobalRotation = rotation;
		
		// The tip starts 30 units out along Direction, and retraction returns it to this same
		// point rather than to the origin.
		TongueEnd.GlobalPosition = GlobalPosition + Direction * 30;

		GlobalTweenFactory.DisposeProperly(Tween);
		Tween = GlobalTweenFactory.Create();
		Tween.TweenMethod(Callable.From<Vector2>(Licking), GlobalPosition + Direction * 30, destination, duration)
			.SetTrans(Tween.TransitionType.Quart);
		// The outward duration is passed on, so retraction takes as long as extension.
		Tween.TweenCallback(Callable.From(() => FullyExtended(duration: duration)));
	}

	private void FullyExtended(bool hitSomething = false, float duration = 0.3f)
	{
		float delay = 0f; 
		if(hitSomething)
			delay = 0.2f;

		GlobalTweenFactory.DisposeProperly(Tween);
		Tween = GlobalTweenFactory.Create();
		// Retraction starts from the tip's current position, so a hit partway out still retracts
		// over the full duration.
		Tween.TweenMethod(Callable.From<Vector2>(Licking), TongueEnd.GlobalPosition, GlobalPosition + Direction * 30,
			duration).SetTrans(Tween.TransitionType.Expo).SetDelay(delay);
		Tween.TweenCallback(Callable.From(LickComplete));
	}

	private void Licking(Vector2 position)
	{
		TongueEnd.GlobalPosition = position;
		// Point 1 of the middle line follows the tip's local position, stretching the line as the
		// tip moves.
		TongueMiddle.SetPointPosition(1, TongueEnd.Position);
	}

	private void LickComplete()
	{
		Visible = false;
		// Detection also stops here for licks that reached full length without a hit.
		TongueEnd.StopDetecting();
		EmitSignal(SignalName.LickFinished);
	}
	
	internal void SetTongueOffset(Vector2 tongueOffset)
	{
		Position = tongueOffset;
	}

	public void SetTongueColor(Color color)
	{
		TongueStart.Modulate = color;
		TongueMiddle.Modulate = color;
		TongueEnd.Modulate = color;
	}

	internal void Destroy()
	{
		GlobalTweenFactory.DisposeProperly(Tween);
		QueueFree();
	}

	internal void Controlled()
	{
		// Controlled turns collision mask layer 3 on for the tip, and Release turns it off again.
		TongueEnd.SetCollisionMaskValue(3, true);
	}
	internal void Release()
	{
		TongueEnd.SetCollisionMaskValue(3, false);
	}
}
