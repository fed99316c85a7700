// Stand-in for the Godot engine's C# API (GodotSharp): the namespace Godot.Bridge, which two
// scripts import (the engine's script bridge lives there; nothing in it is called).
namespace Godot.Bridge
{
    public static class ScriptManagerBridge { }
}
