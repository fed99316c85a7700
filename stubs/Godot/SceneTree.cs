// Stand-in for the Godot engine: the SceneTree and its main loop. Each frame runs as Godot's does:
// input events, physics (physics_frame, deferred calls, _PhysicsProcess), then process
// (process_frame, deferred calls, _Process, deferred calls, timers, tweens) and the queued frees.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot
{
    public partial class SceneTree : MainLoop
    {
        public new class SignalName : MainLoop.SignalName
        {
            public static readonly StringName ProcessFrame = "process_frame";
            public static readonly StringName PhysicsFrame = "physics_frame";
        }

        public event Action ProcessFrame
        {
            add => AddSignalHandler(SignalName.ProcessFrame, value);
            remove => RemoveSignalHandler(SignalName.ProcessFrame, value);
        }

        internal static SceneTree Instance;

        private readonly List<SceneTreeTimer> timers = new();
        private readonly List<Tween> tweens = new();

        public Window Root { get; }

        public bool QuitRequested { get; private set; }

        public int ExitCode { get; private set; }

        public SceneTree()
        {
            Instance = this;
            Root = new Window { Name = "root" };
            Root.EnterTreeAsRoot(this);
        }

        /// <summary>
        /// All three flags are ignored. Every timer is stepped once per frame with the process
        /// delta, whereas Godot honours pausing, physics-step timing and time scale.
        /// </summary>
        public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
        {
            var timer = new SceneTreeTimer(timeSec);
            timers.Add(timer);
            return timer;
        }

        public Tween CreateTween() => CreateTween(null);

        internal Tween CreateTween(Node boundNode)
        {
            var tween = new Tween(boundNode);
            tweens.Add(tween);
            return tween;
        }

        public Array<Node> GetNodesInGroup(StringName group) =>
            new(AllNodes().Where(n => n.IsInGroup(group)));

        public void Quit(int exitCode = 0)
        {
            QuitRequested = true;
            ExitCode = exitCode;
        }

        internal List<Node> AllNodes()
        {
            var nodes = new List<Node>();
            Root.CollectInTreeOrder(nodes);
            return nodes;
        }

        /// <summary>Runs one physics step and one process frame with the engine's fixed deltas.</summary>
        internal void Iteration()
        {
            Engine.ProcessFrames++;
            Engine.InFrame = true;
            try
            {
                Input.FlushEvents(this);

                double physicsDelta = Engine.PhysicsDelta;
                EmitSignal(SignalName.PhysicsFrame);
                Engine.FlushDeferred();
                foreach (var node in AllNodes())
                    node.RunPhysicsProcess(physicsDelta);
                Engine.FlushDeferred();

                double delta = Engine.ProcessDelta;
                EmitSignal(SignalName.ProcessFrame);
                Engine.FlushDeferred();
                foreach (var node in AllNodes())
                    node.RunProcess(delta);
                Engine.FlushDeferred();

                foreach (var timer in timers.ToArray())
                    if (timer.Step(delta))
                        timers.Remove(timer);
                foreach (var tween in tweens.ToArray())
                    if (!tween.Step(delta))
                        tweens.Remove(tween);
                Engine.FlushDeferred();
                Engine.FlushDeletes();
            }
            finally
            {
                Engine.InFrame = false;
            }
        }
    }

    public partial class Node
    {
        private HashSet<string> groups;

        /// <summary>
        /// The persistent flag is ignored. In Godot it marks the group to be saved with a packed
        /// scene.
        /// </summary>
        public void AddToGroup(StringName group, bool persistent = false) => (groups ??= new HashSet<string>()).Add(group);

        public bool IsInGroup(StringName group) => groups != null && groups.Contains(group);

        internal void EnterTreeAsRoot(SceneTree sceneTree)
        {
            PropagateEnterTree(sceneTree);
            PropagateReady();
        }
    }

    /// <summary>The engine's shared state: deltas, frame count, the deferred-call and delete queues.</summary>
    internal static class Engine
    {
        public static double PhysicsDelta = 1.0 / 60;
        public static double ProcessDelta = 1.0 / 60;
        public static ulong ProcessFrames;
        public static bool InFrame;

        private static readonly List<(GodotObject Target, Action Call)> deferred = new();
        private static readonly List<Node> deletes = new();

        public static void Defer(GodotObject target, Action call) => deferred.Add((target, call));

        /// <summary>Runs the queued calls, and the calls they queue, as Godot's message queue flush does.</summary>
        public static void FlushDeferred()
        {
            while (deferred.Count > 0)
            {
                var calls = deferred.ToArray();
                deferred.Clear();
                foreach (var (target, call) in calls)
                    if (!target.IsFreed)
                        Guard(call);
            }
        }

        public static void QueueDelete(Node node) => deletes.Add(node);

        public static void FlushDeletes()
        {
            while (deletes.Count > 0)
            {
                var nodes = deletes.ToArray();
                deletes.Clear();
                foreach (var node in nodes)
                    Guard(node.Free);
            }
        }

        /// <summary>Exceptions in engine callbacks are printed with their stack; the frame goes on.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                GD.PrintErr("ERROR: " + e);
            }
        }

        public static string ToPascal(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            if (!name.Contains('_'))
                return char.ToUpperInvariant(name[0]) + name.Substring(1);
            return string.Concat(name.Split('_', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)));
        }

        public static bool IsCollection(Type type) =>
            type.IsArray || (type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(string));
    }
}
