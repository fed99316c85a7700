// Stand-in for the Godot engine's C# API (GodotSharp): input, OS, time, window, audio buses,
// project settings and files. res:// is the --path folder; user:// is Godot's user folder
// ($XDG_DATA_HOME or ~/.local/share, then godot/app_userdata/<config/name>). There is no window or
// audio device: window and bus state is kept as set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Godot
{
    public static class Input
    {
        public enum MouseModeEnum { Visible = 0, Hidden = 1, Captured = 2, Confined = 3 }

        private sealed class ActionState
        {
            public bool Pressed;
            public ulong PressedFrame = ulong.MaxValue;
            public ulong ReleasedFrame = ulong.MaxValue;
        }

        private static readonly Dictionary<string, ActionState> actions = new();
        private static readonly List<InputEvent> pending = new();

        public static MouseModeEnum MouseMode { get; set; }

        internal static Vector2 MousePosition { get; private set; }

        /// <summary>Where the pointer is; the host and tests move it as a player would.</summary>
        public static void WarpMouse(Vector2 position) => MousePosition = position;

        /// <summary>
        /// exactMatch is ignored here; in Godot it makes the check fail when the pressed event
        /// carries extra modifier keys.
        /// </summary>
        public static bool IsActionPressed(StringName action, bool exactMatch = false) => State(action).Pressed;

        public static bool IsActionJustPressed(StringName action, bool exactMatch = false) =>
            State(action).PressedFrame == Engine.ProcessFrames;

        public static bool IsActionJustReleased(StringName action, bool exactMatch = false) =>
            State(action).ReleasedFrame == Engine.ProcessFrames;

        /// <summary>Presses an action without an input event, as Godot's Input.ActionPress does.</summary>
        public static void ActionPress(StringName action, float strength = 1) => Apply(action, true);

        public static void ActionRelease(StringName action) => Apply(action, false);

        /// <summary>Feeds an event as the player's device would: it reaches the nodes' _Input on the next frame.</summary>
        public static void ParseInputEvent(InputEvent @event) => pending.Add(@event);

        private static void Apply(string action, bool pressed)
        {
            var state = State(action);
            if (state.Pressed == pressed)
                return;
            state.Pressed = pressed;
            ulong frame = Engine.InFrame ? Engine.ProcessFrames : Engine.ProcessFrames + 1;
            if (pressed)
                state.PressedFrame = frame;
            else
                state.ReleasedFrame = frame;
        }

        private static ActionState State(string action)
        {
            if (!actions.TryGetValue(action, out var state))
            {
                if (!ProjectSettings.HasSetting("input/" + action))
                    GD.PrintErr($"The InputMap action \"{action}\" doesn't exist.");
                actions[action] = state = new ActionState();
            }
            return state;
        }

        /// <summary>At the start of a frame: the events fed since the last one reach _Input, last node first.</summary>
        internal static void FlushEvents(SceneTree tree)
        {
            var events = pending.ToArray();
            pending.Clear();
            foreach (var @event in events)
            {
                if (@event is InputEventAction action)
                    Apply(action.Action, action.Pressed);
                var nodes = tree.AllNodes();
                for (int i = nodes.Count - 1; i >= 0; i--)
                    nodes[i].RunInput(@event);
            }
        }
    }

    public partial class Node
    {
        internal void RunInput(InputEvent @event)
        {
            if (IsInstanceValid(this) && IsInsideTree())
                Engine.Guard(() => _Input(@event));
        }
    }

    public static class OS
    {
        /// <summary>
        /// This list is fixed whatever the machine: on Windows or in a release export it still
        /// answers linux and debug, while Godot reports the running platform and build.
        /// </summary>
        private static readonly HashSet<string> features = new() { "pc", "linux", "64", "x86_64", "debug", "template" };

        public static bool HasFeature(string tagName) => features.Contains(tagName);

        /// <summary>No desktop here: the request is printed and succeeds, as a headless run would.</summary>
        public static Error ShellOpen(string uri)
        {
            GD.Print("[OS] open " + uri);
            return Error.Ok;
        }

        /// <summary>
        /// Only the Linux layout is built. Godot uses %APPDATA% on Windows and
        /// ~/Library/Application Support on macOS, and honours
        /// application/config/use_custom_user_dir, which this ignores.
        /// </summary>
        public static string GetUserDataDir()
        {
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            string name = ProjectSettings.GetSetting("application/config/name", "").As<string>();
            return Path.Combine(dataHome, "godot", "app_userdata", string.IsNullOrEmpty(name) ? "[unnamed project]" : name);
        }
    }

    public static class Time
    {
        public static double GetUnixTimeFromSystem() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
    }

    public static class DisplayServer
    {
        public enum WindowMode { Windowed = 0, Minimized = 1, Maximized = 2, Fullscreen = 3, ExclusiveFullscreen = 4 }
        public enum WindowFlags { ResizeDisabled = 0, Borderless = 1, AlwaysOnTop = 2, Transparent = 3 }
        public enum VSyncMode { Disabled = 0, Enabled = 1, Adaptive = 2, Mailbox = 3 }

        private static WindowMode mode = WindowMode.Windowed;
        private static VSyncMode vsync = VSyncMode.Enabled;
        private static readonly HashSet<WindowFlags> flags = new();

        public static Vector2I WindowSize { get; private set; } = new(1152, 648);

        /// <summary>
        /// The windowId arguments are ignored: every id reads and writes this one stored state,
        /// where Godot addresses each window separately.
        /// </summary>
        public static WindowMode WindowGetMode(int windowId = 0) => mode;
        /// <summary>
        /// Only the mode is stored: WindowGetSize keeps reporting the last size set after
        /// fullscreen or maximize, unlike a real window.
        /// </summary>
        public static void WindowSetMode(WindowMode windowMode, int windowId = 0) => mode = windowMode;
        public static VSyncMode WindowGetVsyncMode(int windowId = 0) => vsync;
        public static void WindowSetVsyncMode(VSyncMode vsyncMode, int windowId = 0) => vsync = vsyncMode;
        public static bool WindowGetFlag(WindowFlags flag, int windowId = 0) => flags.Contains(flag);

        public static void WindowSetFlag(WindowFlags flag, bool enabled, int windowId = 0)
        {
            if (enabled)
                flags.Add(flag);
            else
                flags.Remove(flag);
        }

        public static void WindowSetSize(Vector2I size, int windowId = 0) => WindowSize = size;

        public static Vector2I WindowGetSize(int windowId = 0) => WindowSize;
    }

    /// <summary>Audio buses as the project's res://default_bus_layout.tres lays them out; volume and mute are kept.</summary>
    public static class AudioServer
    {
        private sealed class Bus
        {
            public string Name;
            public float VolumeDb;
            public bool Mute;
        }

        private static List<Bus> buses;

        private static List<Bus> Buses()
        {
            if (buses != null)
                return buses;
            buses = new List<Bus> { new() { Name = "Master" } };
            string layout = ProjectSettings.GlobalizePath("res://default_bus_layout.tres");
            if (File.Exists(layout))
                foreach (var line in File.ReadAllLines(layout))
                {
                    var parts = line.Split('=', 2);
                    var key = parts[0].Trim().Split('/');
                    // Only bus/N/name is read. volume_db, mute and the other bus keys in the
                    // layout stay at 0 dB and unmuted here, where Godot loads them.
                    if (parts.Length == 2 && key.Length == 3 && key[0] == "bus" && key[2] == "name" && int.TryParse(key[1], out int index))
                    {
                        while (buses.Count <= index)
                            buses.Add(new Bus());
                        buses[index].Name = parts[1].Trim().TrimStart('&').Trim('"');
                    }
                }
            return buses;
        }

        public static int GetBusIndex(StringName busName) => Buses().FindIndex(b => b.Name == busName);

        public static void SetBusVolumeDb(int busIdx, float volumeDb) => At(busIdx, b => b.VolumeDb = volumeDb);

        /// <summary>
        /// An out-of-range index quietly gives 0 here and false in IsBusMute; Godot prints an index
        /// error for both.
        /// </summary>
        public static float GetBusVolumeDb(int busIdx) => busIdx >= 0 && busIdx < Buses().Count ? Buses()[busIdx].VolumeDb : 0;

        public static void SetBusMute(int busIdx, bool enable) => At(busIdx, b => b.Mute = enable);

        public static bool IsBusMute(int busIdx) => busIdx >= 0 && busIdx < Buses().Count && Buses()[busIdx].Mute;

        private static void At(int index, Action<Bus> action)
        {
            if (index < 0 || index >= Buses().Count)
                GD.PrintErr($"Index p_bus = {index} is out of bounds (buses.size() = {Buses().Count}).");
            else
                action(Buses()[index]);
        }

        internal static void Reset() => buses = null;
    }

    /// <summary>project.godot: sections of key=value lines; a key is "section/key".</summary>
    public static class ProjectSettings
    {
        /// <summary>
        /// Only this engine default is known. Godot has a default for every built-in setting, so
        /// HasSetting and GetSetting miss the rest here unless project.godot lists them.
        /// </summary>
        private static readonly Dictionary<string, object> builtIn = new() { ["physics/2d/default_gravity"] = 980.0 };
        private static Dictionary<string, string> raw = new();

        internal static string ResourcePath { get; private set; } = Directory.GetCurrentDirectory();

        internal static IReadOnlyDictionary<string, string> Raw => raw;

        internal static void Load(string projectDir)
        {
            ResourcePath = Path.GetFullPath(projectDir);
            raw = new Dictionary<string, string>();
            string section = "";
            var lines = File.ReadAllLines(Path.Combine(ResourcePath, "project.godot"));
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0)
                    continue;
                string value = line.Substring(eq + 1).Trim();
                while (value.Count(c => c == '{') > value.Count(c => c == '}') && i + 1 < lines.Length)
                    value += "\n" + lines[++i];
                string key = line.Substring(0, eq).Trim();
                raw[section.Length > 0 ? section + "/" + key : key] = value;
            }
            ClassDB.Reset();
            AudioServer.Reset();
        }

        public static bool HasSetting(string name) => raw.ContainsKey(name) || builtIn.ContainsKey(name);

        public static Variant GetSetting(string name, Variant defaultValue = default)
        {
            if (raw.TryGetValue(name, out var value))
                return Variant.From(ParseValue(value));
            return builtIn.TryGetValue(name, out var builtInValue) ? Variant.From(builtInValue) : defaultValue;
        }

        /// <summary>
        /// Only quoted strings, true/false and numbers are converted. Anything else, such as
        /// Vector2(...) or a { } dictionary, comes back as its raw text, where Godot gives the
        /// typed value.
        /// </summary>
        private static object ParseValue(string value)
        {
            if (value.StartsWith("\"") && value.EndsWith("\""))
                return value.Substring(1, value.Length - 2).Replace("\\\"", "\"");
            if (value == "true" || value == "false")
                return value == "true";
            if (long.TryParse(value, out long whole))
                return whole;
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
                return number;
            return value;
        }

        public static string GlobalizePath(string path)
        {
            if (path.StartsWith("res://"))
                return Path.Combine(ResourcePath, path.Substring("res://".Length));
            if (path.StartsWith("user://"))
                return Path.Combine(OS.GetUserDataDir(), path.Substring("user://".Length));
            return path;
        }
    }

    public partial class FileAccess : RefCounted
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        private readonly string file;
        private readonly ModeFlags mode;
        private string buffer = "";
        private bool closed;

        private FileAccess(string file, ModeFlags mode)
        {
            this.file = file;
            this.mode = mode;
            if (mode == ModeFlags.Read)
                buffer = File.ReadAllText(file);
        }

        public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

        public static FileAccess Open(string path, ModeFlags flags)
        {
            string file = ProjectSettings.GlobalizePath(path);
            if (flags == ModeFlags.Read && !File.Exists(file))
                return null;
            // Every mode but Read empties the file here. In Godot, ReadWrite keeps the contents
            // and fails on a missing file, and only Write and WriteRead truncate.
            if (flags != ModeFlags.Read)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }
            return new FileAccess(file, flags);
        }

        public string GetAsText(bool skipCr = false) => skipCr ? buffer.Replace("\r", "") : buffer;

        public bool StoreString(string @string)
        {
            buffer += @string;
            Flush();
            return true;
        }

        public void Flush()
        {
            if (mode != ModeFlags.Read && !closed)
                File.WriteAllText(file, buffer);
        }

        public void Close()
        {
            Flush();
            closed = true;
        }
    }

    public partial class DirAccess : RefCounted
    {
        private readonly string directory;
        private List<(string Name, bool IsDir)> entries;
        private int index;
        private bool currentIsDir;

        private DirAccess(string directory) { this.directory = directory; }

        public static DirAccess Open(string path)
        {
            string directory = ProjectSettings.GlobalizePath(path);
            return Directory.Exists(directory) ? new DirAccess(directory) : null;
        }

        public Error ListDirBegin()
        {
            entries = Directory.GetDirectories(directory).Select(d => (Path.GetFileName(d), true))
                .Concat(Directory.GetFiles(directory).Select(f => (Path.GetFileName(f), false)))
                .OrderBy(e => e.Item1, StringComparer.Ordinal).ToList();
            index = 0;
            return Error.Ok;
        }

        public string GetNext()
        {
            if (entries == null || index >= entries.Count)
                return "";
            var entry = entries[index++];
            currentIsDir = entry.IsDir;
            return entry.Name;
        }

        public bool CurrentIsDir() => currentIsDir;

    }
}
