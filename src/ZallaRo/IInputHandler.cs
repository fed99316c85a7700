/*
 * Contract for objects that receive a single Godot InputEvent to handle.
 */
using Godot;
namespace ZallaRo;

public interface IInputHandler {
    public void HandleInputEvent(InputEvent input);
}
