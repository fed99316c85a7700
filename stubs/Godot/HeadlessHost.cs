// Stand-in for the `godot` binary's start-up, headless: reads project.godot under --path (the
// res:// root), adds the autoloads in order (a .tscn autoload by scene rule 1, a .cs autoload as
// its class), then the main scene, and runs frames with a fixed delta as fast as the machine
// allows. --quit-after N and --fixed-fps N are as in Godot's command line.
using System;
using System.IO;
using System.Linq;

namespace Godot
{
    public static class HeadlessHost
    {
        public static SceneTree Tree { get; private set; }

        /// <summary>Starts the project in projectDir: autoloads, then the main scene.</summary>
        public static SceneTree Boot(string projectDir, int fixedFps = 60)
        {
            ProjectSettings.Load(projectDir);
            Engine.ProcessDelta = Engine.PhysicsDelta = 1.0 / fixedFps;
            Tree = new SceneTree();
            foreach (var (key, value) in ProjectSettings.Raw.Where(e => e.Key.StartsWith("autoload/")).ToList())
            {
                string path = value.Trim('"').TrimStart('*');
                string name = key.Substring("autoload/".Length);
                Node node = path.EndsWith(".cs")
                    ? (Node)Activator.CreateInstance(ClassDB.FindScriptClass(Path.GetFileNameWithoutExtension(path), typeof(Node)))
                    : ResourceLoader.Load<PackedScene>(path).Instantiate<Node>();
                node.Name = name;
                Tree.Root.AddChild(node);
            }
            string mainScene = ProjectSettings.GetSetting("application/run/main_scene").As<string>();
            if (!string.IsNullOrEmpty(mainScene))
            {
                var main = ResourceLoader.Load<PackedScene>(mainScene).Instantiate<Node>();
                Tree.Root.AddChild(main);
            }
            return Tree;
        }

        /// <summary>Runs frames (a quit request is for the caller to act on).</summary>
        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
                Tree.Iteration();
        }

        /// <summary>The command line: --path DIR [--quit-after N] [--fixed-fps N].</summary>
        public static int Main(string[] args)
        {
            string path = ".";
            int quitAfter = -1;
            int fps = 60;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--path": path = args[++i]; break;
                    case "--quit-after": quitAfter = int.Parse(args[++i]); break;
                    case "--fixed-fps": fps = int.Parse(args[++i]); break;
                    case "--headless": break;
                    default:
                        Console.Error.WriteLine($"Unknown argument: {args[i]}");
                        return 1;
                }
            }
            Boot(path, fps);
            while (!Tree.QuitRequested && (quitAfter < 0 || Engine.ProcessFrames < (ulong)quitAfter))
                Tree.Iteration();
            return Tree.ExitCode;
        }
    }
}
