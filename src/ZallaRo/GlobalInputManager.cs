/*
 * Tracks whether the player is on mouse and keyboard or a controller and forwards each input event
 * to one static handler. Joypad button or motion events select controller and any other event
 * selects keyboard; only an actual change emits the matching signal and shows or hides the mouse
 * cursor.
 */
using Godot;

namespace ZallaRo
{
	public partial class GlobalInputManager : Node
	{
		public bool IsUsingMouseAndKeyboard = true;

		public static IInputHandler InputHandler;

		public override void _Input(InputEvent @event)
		{
			HandleInputEvent(@event);
		}

		public static void SetInputHandler(IInputHandler inputHandler) => InputHandler = inputHandler;
		/// <summary>
		/// The cast throws if the stored handler is not a T.
		/// </summary>
		public static T GetInputHandler<T>() where T : IInputHandler => (T)InputHandler;

		public void HandleInputEvent(InputEvent input)
		{
			if (input is InputEventJoypadButton || input is InputEventJoypadMotion)
			{
				SetUsingKeyboard(false);
			}
			else
			{
				SetUsingKeyboard(true);
			}

			// With no handler set, events still update the input mode.
			if (InputHandler != null)
				InputHandler.HandleInputEvent(input);
		}

		private void SetUsingKeyboard(bool isUsingKeyboard)
		{
			// Returning early keeps signals from firing on every event of the same kind.
			if (isUsingKeyboard == IsUsingMouseAndKeyboard)
				return;

			IsUsingMouseAndKeyboard = isUsingKeyboard;
			if (IsUsingMouseAndKeyboard)
			{
				EmitSignal(SignalName.SwitchedToKeyboard);
				Input.MouseMode = Input.MouseModeEnum.Visible;
			}
			else
			{
				EmitSignal(SignalName.SwitchedToController);
				Input.MouseMode = Input.MouseModeEnum.Hidden;
			}
		}

		[Signal] public delegate void SwitchedToKeyboardEventHandler();
		[Signal] public delegate void SwitchedToControllerEventHandler();
	}
}
