/*
 * Runs a popup that fades in, then shows pending frogs one card at a time from GlobalFrogManager.
 * Pressing a card spawns that frog and shows the next card. When no pending frog is left, it fades
 * out, hands input back to the world's main input manager, emits Closed and frees itself. The
 * Tween field holds whichever animation is current.
 */
using System;
using System.Collections.Generic;
using Game.scenes.global.ui.pop_ups.pending_frogs;
using Godot;
using GodotUtilities;
using GodotUtilities.Logic;
using ZallaRo;


namespace Game.scenes.global.ui.pop_ups {
	public partial class PendingFrogsPopup : MarginContainer, IInputHandler {
		[Signal]
		public delegate void ClosedEventHandler();

		private PackedScene PendingFrogCardScene = ResourceLoader
			.Load<PackedScene>("res://scenes/global/ui/pop-ups/pending-frogs/PendingFrogCard.tscn");

		private Tween Tween;

		[Node]
		private MarginContainer CardHolder;

		[Node]
		private MarginContainer TweenContainer;

		private PendingFrogCard CurrentCard;

		public override void _Notification(int what) {
			// Wiring nodes here, before _Ready, means the [Node] fields are set by the time
			// StartDisplay uses them.
			if(what == NotificationSceneInstantiated) {
				this.WireNodes();
				GlobalInputManager.SetInputHandler(this);
			}
		}

		public override void _Ready() {
			StartDisplay();
		}

		protected void StartDisplay() {
			Tween = GlobalTweenFactory.Create();
			TweenContainer.Modulate = new Color(1, 1, 1, 0);
			Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 1), 0.5f);
			// The first card appears only after the 0.5 second fade-in finishes.
			Tween.TweenCallback(Callable.From(DisplayNextPendingFrog));
		}

		private void DisplayNextPendingFrog() {
			FrogSaveData frogSaveData = GlobalFrogManager.GetPendingFrog();
			// Null means no pending frog remains, so the popup closes, even on the first call.
			if(frogSaveData != null) {
				PendingFrogCard card = PendingFrogCardScene.Instantiate<PendingFrogCard>();
				card.FrogSaveData = frogSaveData;
				CardHolder.AddChild(card);
				card.ButtonPressed += CardPressed;
				PopInCard();
				CurrentCard = card;
			}
			else {
				StartDestroy();
			}
		}

		private void StartDestroy() {
			// The old tween is disposed before the field is reused for the fade-out.
			GlobalTweenFactory.DisposeProperly(Tween);
			Tween = GlobalTweenFactory.Create();
			Tween.TweenProperty(TweenContainer, "modulate", new Color(1, 1, 1, 0), 1.0f);
			Tween.TweenCallback(Callable.From(Destroy));
		}

		private void Destroy() {
			GlobalInputManager.SetInputHandler(GlobalCurrentRunManager.CurrentWorld.MainGameInputManager);
			EmitSignal(SignalName.Closed);
			GlobalTweenFactory.DisposeProperly(Tween);
			QueueFree();
		}

		private void CardPressed() {
			// CurrentCard is the card whose button fired, set when it was displayed.
			GlobalFrogManager.SpawnPendingFrog(CurrentCard.FrogSaveData);
			GlobalCurrentRunManager.UI.RemovePendingFrog();
			DisplayNextPendingFrog();
		}


		private void PopInCard() {
			Tween = GlobalTweenFactory.Create();
			List<string> directions = new List<string> { "margin_bottom", "margin_left", "margin_right", "margin_top" };
			// Next(4) returns 0 to 3, choosing one margin. That margin starts at 1000 and tweens
			// to 0 while the card fades in, both over 0.1 seconds, so the card bounces in from
			// that side.
			string direction = directions[new Random().Next(4)];
			CardHolder.AddThemeConstantOverride(direction, 1000);
			CardHolder.Modulate = new Color(1, 1, 1, 0);

			Tween.SetParallel();
			Tween.TweenProperty(CardHolder, "modulate", new Color(1, 1, 1, 1), 0.1f);
			Tween.TweenProperty(CardHolder, $"theme_override_constants/{direction}", 0, 0.1f)
				.SetTrans(Tween.TransitionType.Bounce);
		}

		public void HandleInputEvent(InputEvent input) {
			Input.IsActionJustReleased(InputEventType.Back.Value);
		}
	}
}
