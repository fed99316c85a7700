// Stand-in for the Godot engine: the GodotUtilities stand-in instances script classes by scene rule 1.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GodotUtilities.Stub")]
