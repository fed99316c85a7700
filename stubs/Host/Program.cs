// The host: stand-in for the `godot` binary. Usage: godot-headless --path src/Game [--quit-after N] [--fixed-fps N]
return Godot.HeadlessHost.Main(args);
