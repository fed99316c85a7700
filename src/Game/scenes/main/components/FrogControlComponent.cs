/*
 * Turns player input into actions for one controlled frog. It registers itself as the global input
 * handler when instantiated, starts jump, croak, scream and tongue actions, and hands input back
 * to the world's input manager on Destroy. The PerformingAction flag lets one action run at a
 * time. Each action subscribes one-shot handlers to visual, tongue or collision events, and the
 * last handler in each chain clears the flag. A jump is charged by holding the key, while _Process
 * adds frame time until the key is released.
 */
using Game.scenes.@global;
using Game.scenes.components;
using Game.scenes.entities;
using Godot;
using ZallaRo;

namespace Game.scenes.main.components;

public partial class FrogControlComponent : Node2D, IInputHandler
{
	public FrogEntity FrogEntity = null!;

	public bool Active = true;
	
	/// <summary>
	/// Set when an action begins and cleared only by that action's final callback; while it is set,
	/// new actions are ignored.
	/// </summary>
	private bool PerformingAction = false;
	private bool IsPerformingJump = false;
	private Vector2 ClickedPosition = Vector2.Zero;
	/// <summary>
	/// Seconds the jump key has been held; Jump clamps it to the limits below and then resets it to
	/// zero.
	/// </summary>
	private double JumpChargeAmount = 0;
	private readonly double JumpChargeMinAmount = 0.15;
	private readonly double JumpChargeMaxAmount = 0.75;

	public override void _Notification(int what)
	{
		if(what != NotificationSceneInstantiated) return;
		GlobalInputManager.SetInputHandler(this);
	}

	public override void _Process(double delta)
	{
		if(IsPerformingJump) JumpChargeAmount += delta;
	}

	public void HandleInputEvent(InputEvent input)
	{
		if(Active == false) return;
		if (Input.IsActionJustReleased(InputEventType.Back.Value)) {
			GlobalCurrentRunManager.CurrentControlledFrog.ReleaseControl();
			GlobalPopupManager.CloseFroggyModePopup();
		}
		
		
		
		// This check comes before the PerformingAction gate because a charging jump has already
		// set that flag; a release without an earlier press is ignored.
		if (IsPerformingJump && Input.IsActionJustReleased(InputEventType.Jump.Value)) {
			PerformingAction = true;
			IsPerformingJump = false;
			ClickedPosition = GetGlobalMousePosition();
			Jump();
		}
		if (PerformingAction == true) return;
		if (Input.IsActionJustPressed(InputEventType.Jump.Value)) {
			PerformingAction = true;
			IsPerformingJump = true;
			FrogEntity.FrogVisualComponent.BeginJumpAnimation();
		}
		if (Input.IsActionJustReleased(InputEventType.Croak.Value)) {
			PerformingAction = true;
			// Each handler unsubscribes itself when it fires, so handlers don't stack up over
			// repeated croaks.
			FrogEntity.FrogVisualComponent.CroakFinished += CroakFinished;
			FrogEntity.FrogVisualComponent.CroakStarted += CroackStarted;
			FrogEntity.FrogVisualComponent.BeginCroakAnimation();
		}
		if (Input.IsActionJustReleased(InputEventType.Scream.Value)) {
			PerformingAction = true;
			FrogEntity.FrogVisualComponent.ScreamFinished += ScreamFinished;
			FrogEntity.FrogVisualComponent.ScreamStarted += ScreamStarted;
			FrogEntity.FrogVisualComponent.BeginScreamAnimation();
		}
		if (Input.IsActionJustReleased(InputEventType.Tongue.Value)) {
			PerformingAction = true;
			ClickedPosition = GetGlobalMousePosition();
			// The tongue chain is: open animation, then BeginLick toward the click position
			// captured above, then the closing animation; EndLick clears the flag.
			FrogEntity.FrogVisualComponent.LickFullyOpen += LickFullyOpen;
			FrogEntity.FrogVisualComponent.BeginLickOpenAnimation(0.15f);
		}
	}
	private void Jump()
	{
		GlobalSoundManager.PlayFrogJumpSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, true);
		IsPerformingJump = false;
		Vector2 jumpDirection = FrogEntity.GlobalPosition.DirectionTo(ClickedPosition);
		JumpDirection jumpSide = JumpDirection.Right;
		if(jumpDirection.X < 0) jumpSide = JumpDirection.Left;
		float frogUpRotation = Mathf.Pi;
		float joinedArea = Mathf.Pi / 2;
		
		
		float minRotation = frogUpRotation - (joinedArea / 2);
		float maxRotation = frogUpRotation + (joinedArea / 2);
		float floorRotation = FrogEntity.GetFloorNormal().Angle() + Mathf.Pi / 2; // add 90 degrees because the floor normal points 90 degrees away from the floor
		// Angle() lies in (-π, π], so the shifted value lies in (-π/2, 3π/2] and the window π ±
		// π/4 needs no wraparound; a normal pointing straight down (screen y grows downward) gives
		// exactly π.
		if(floorRotation >= minRotation && floorRotation <= maxRotation) {
			
			if(jumpSide == JumpDirection.Right) jumpSide = JumpDirection.Left;
			else jumpSide = JumpDirection.Right;
			// On such a surface the side is mirrored and the push is biased downward; otherwise it
			// is biased upward, e.g. a level click to the right (1, 0) becomes (1, -1.5)
			// normalized.
			jumpDirection = (jumpDirection + Vector2.Down * 1.5f).Normalized();
		}
		else {
			jumpDirection = (jumpDirection + Vector2.Up * 1.5f).Normalized();
		}
	
		if (JumpChargeAmount > JumpChargeMaxAmount) JumpChargeAmount = JumpChargeMaxAmount;
		else if (JumpChargeAmount < JumpChargeMinAmount) JumpChargeAmount = JumpChargeMinAmount;
		// Ranges from 0.2 to 1; e.g. holding for 0.3 s gives 0.4.
		double jumpPercent = JumpChargeAmount / JumpChargeMaxAmount;
		float jumpStrength = GlobalDataManager.GetFrogDataFromFrogSave(FrogEntity.FrogSaveData).JumpStrength;
		// Godot multiplies vectors component-wise, so a charge fraction of 0.4 and a strength of
		// 10 give 12 times jumpDirection.
		Vector2 jumpVector = new Vector2((float)(jumpPercent * jumpStrength), (float)(jumpPercent * jumpStrength)) * 3 * jumpDirection;
		// The landing handler clears PerformingAction, so no other action can start until the frog
		// lands.
		FrogEntity.FrogCollisionStateComponent.PlayerLandedOnFloor += LandedFromJump;
		FrogEntity.InvokeJump(jumpSide, jumpVector);
		JumpChargeAmount = 0;
	}
	
	private void LandedFromJump()
	{
		FrogEntity.FrogCollisionStateComponent.PlayerLandedOnFloor -= LandedFromJump;
		PerformingAction = false;
	}
	private void LickFullyOpen()
	{
		FrogEntity.FrogVisualComponent.LickFullyOpen -= LickFullyOpen;
		FrogEntity.TongueComponent.LickFinished += LickFinished;
		FrogEntity.TongueComponent.BeginLick(ClickedPosition, 0.3f);
		GlobalSoundManager.PlayTongueSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, true);
	}
	private void LickFinished()
	{
		FrogEntity.TongueComponent.LickFinished -= LickFinished;
		FrogEntity.FrogVisualComponent.LickClosed += EndLick;
		FrogEntity.FrogVisualComponent.BeginLickClosed();
	}
	private void EndLick()
	{
		FrogEntity.FrogVisualComponent.LickClosed -= EndLick;
		PerformingAction = false;
	}	
	
	private void CroackStarted()
	{
		FrogEntity.FrogVisualComponent.CroakStarted -= CroackStarted;
		GlobalSoundManager.PlayFrogSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, true);
	}
	private void CroakFinished()
	{
		FrogEntity.FrogVisualComponent.CroakFinished -= CroakFinished;
		PerformingAction = false;
	}
	
	private void ScreamStarted()
	{
		FrogEntity.FrogVisualComponent.ScreamStarted -= ScreamStarted;
		GlobalSoundManager.PlayFrogScreamSound(FrogEntity.FrogSaveData, FrogEntity.GlobalPosition, true);
	}
	private void ScreamFinished()
	{
		FrogEntity.FrogVisualComponent.ScreamFinished -= ScreamFinished;
		PerformingAction = false;
	}
	
	public void Destroy()
	{
		// Hands input back to the current world's main input manager before this node is queued
		// for deletion.
		GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
		QueueFree();
	}
}
