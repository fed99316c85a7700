// Stand-in for the Godot engine's C# API (GodotSharp): Tween, its tweeners and SceneTreeTimer, run
// on the frame clock. Steps run in order; SetParallel puts the tweeners that follow into one step.
// Transition and ease types don't change end values (values move linearly).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class SceneTreeTimer : RefCounted
    {
        public new class SignalName : RefCounted.SignalName
        {
            public static readonly StringName Timeout = "timeout";
        }

        public event Action Timeout
        {
            add => AddSignalHandler(SignalName.Timeout, value);
            remove => RemoveSignalHandler(SignalName.Timeout, value);
        }

        public double TimeLeft { get; set; }

        internal SceneTreeTimer(double timeSec) { TimeLeft = timeSec; }

        /// <summary>Counts down; true once it has timed out.</summary>
        internal bool Step(double delta)
        {
            TimeLeft -= delta;
            if (TimeLeft > 0)
                return false;
            TimeLeft = 0;
            EmitSignal(SignalName.Timeout);
            return true;
        }
    }

    public abstract partial class Tweener : RefCounted
    {
        internal double Delay;
        internal double Elapsed;

        internal virtual void Start() { }

        /// <summary>Advances; true when finished.</summary>
        internal abstract bool Step(double delta);
    }

    public partial class PropertyTweener : Tweener
    {
        private readonly GodotObject target;
        private readonly string property;
        private readonly Variant final;
        private readonly double duration;
        private Variant initial;

        internal PropertyTweener(GodotObject target, string property, Variant final, double duration)
        {
            this.target = target;
            this.property = property;
            this.final = final;
            this.duration = duration;
        }

        public PropertyTweener SetTrans(Tween.TransitionType trans) => this;
        public PropertyTweener SetEase(Tween.EaseType ease) => this;
        public PropertyTweener SetDelay(double delay) { Delay = delay; return this; }

        internal override void Start()
        {
            if (IsInstanceValid(target))
                initial = target.GetIndexed(property);
        }

        internal override bool Step(double delta)
        {
            Elapsed += delta;
            if (!IsInstanceValid(target))
                return true;
            if (Elapsed < Delay)
                return false;
            double t = duration <= 0 ? 1 : Math.Min(1, (Elapsed - Delay) / duration);
            target.SetIndexed(property, Tween.Interpolate(initial, final, t));
            return t >= 1;
        }
    }

    public partial class MethodTweener : Tweener
    {
        private readonly Callable method;
        private readonly Variant from;
        private readonly Variant to;
        private readonly double duration;

        internal MethodTweener(Callable method, Variant from, Variant to, double duration)
        {
            this.method = method;
            this.from = from;
            this.to = to;
            this.duration = duration;
        }

        public MethodTweener SetTrans(Tween.TransitionType trans) => this;
        public MethodTweener SetEase(Tween.EaseType ease) => this;
        public MethodTweener SetDelay(double delay) { Delay = delay; return this; }

        internal override bool Step(double delta)
        {
            Elapsed += delta;
            if (Elapsed < Delay)
                return false;
            if (method.IsTargetFreed)
                return true;
            double t = duration <= 0 ? 1 : Math.Min(1, (Elapsed - Delay) / duration);
            method.Call(Tween.Interpolate(from, to, t));
            return t >= 1;
        }
    }

    public partial class CallbackTweener : Tweener
    {
        private readonly Callable callback;

        internal CallbackTweener(Callable callback) { this.callback = callback; }

        public CallbackTweener SetDelay(double delay) { Delay = delay; return this; }

        internal override bool Step(double delta)
        {
            Elapsed += delta;
            if (Elapsed < Delay)
                return false;
            if (!callback.IsTargetFreed)
                callback.Call();
            return true;
        }
    }

    public partial class IntervalTweener : Tweener
    {
        private readonly double time;

        internal IntervalTweener(double time) { this.time = time; }

        internal override bool Step(double delta)
        {
            Elapsed += delta;
            return Elapsed >= time;
        }
    }

    public partial class Tween : RefCounted
    {
        public new class SignalName : RefCounted.SignalName
        {
            public static readonly StringName Finished = "finished";
        }

        public event Action Finished
        {
            add => AddSignalHandler(SignalName.Finished, value);
            remove => RemoveSignalHandler(SignalName.Finished, value);
        }

        public enum TransitionType { Linear = 0, Sine = 1, Quint = 2, Quart = 3, Quad = 4, Expo = 5, Elastic = 6, Cubic = 7, Circ = 8, Bounce = 9, Back = 10, Spring = 11 }

        public enum EaseType { In = 0, Out = 1, InOut = 2, OutIn = 3 }

        private readonly List<List<Tweener>> steps = new();
        private readonly Node boundNode;
        private bool parallel;
        private int loops = 1;
        private int loopsDone;
        private int current;
        private bool started;
        private bool killed;
        private bool finished;
        private List<Tweener> active;

        internal Tween(Node boundNode) { this.boundNode = boundNode; }

        public Tween SetParallel(bool parallel = true)
        {
            this.parallel = parallel;
            return this;
        }

        public Tween SetLoops(int loops = 0)
        {
            this.loops = loops;
            return this;
        }

        public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
            Append(new PropertyTweener(@object, property, finalVal, duration));

        public MethodTweener TweenMethod(Callable method, Variant from, Variant to, double duration) =>
            Append(new MethodTweener(method, from, to, duration));

        public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

        public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener(time));

        private T Append<T>(T tweener) where T : Tweener
        {
            if (parallel && steps.Count > 0)
                steps[^1].Add(tweener);
            else
                steps.Add(new List<Tweener> { tweener });
            return tweener;
        }

        public void Kill() => killed = true;

        public bool IsValid() => !killed && !finished && !IsDisposed;

        public bool IsRunning() => IsValid() && steps.Count > 0;

        /// <summary>Advances the tween; false once it is over and leaves the tree's list.</summary>
        internal bool Step(double delta)
        {
            if (killed || finished)
                return false;
            if (boundNode != null && !IsInstanceValid(boundNode))
            {
                killed = true;
                return false;
            }
            if (steps.Count == 0)
            {
                GD.PrintErr("Tween without commands, aborting.");
                finished = true;
                return false;
            }
            if (!started)
            {
                started = true;
                StartStep(0);
            }
            double remaining = delta;
            while (active != null)
            {
                foreach (var tweener in active.ToArray())
                {
                    bool done = false;
                    Engine.Guard(() => done = tweener.Step(remaining));
                    if (done)
                        active.Remove(tweener);
                    if (killed)
                        return false;
                }
                if (active.Count > 0)
                    return true;
                remaining = 0;
                if (current + 1 < steps.Count)
                {
                    StartStep(current + 1);
                    continue;
                }
                loopsDone++;
                if (loops == 0 || loopsDone < loops)
                {
                    StartStep(0);
                    if (loops == 0)
                        return true;
                    continue;
                }
                finished = true;
                active = null;
                EmitSignal(SignalName.Finished);
                return false;
            }
            return false;
        }

        private void StartStep(int index)
        {
            current = index;
            active = new List<Tweener>(steps[index]);
            foreach (var tweener in active)
            {
                tweener.Elapsed = 0;
                tweener.Start();
            }
        }

        internal static Variant Interpolate(Variant from, Variant to, double t)
        {
            object a = from.Obj, b = to.Obj;
            float ft = (float)t;
            switch (b)
            {
                case Color cb:
                    var ca = a is Color c ? c : cb;
                    return new Color(ca.R + (cb.R - ca.R) * ft, ca.G + (cb.G - ca.G) * ft, ca.B + (cb.B - ca.B) * ft, ca.A + (cb.A - ca.A) * ft);
                case Vector2 vb:
                    return (a is Vector2 va ? va : vb).Lerp(vb, ft);
                case int ib:
                    return (int)Math.Round(ToDouble(a, ib) + (ib - ToDouble(a, ib)) * t);
                case long lb:
                    return (long)Math.Round(ToDouble(a, lb) + (lb - ToDouble(a, lb)) * t);
                case float fb:
                    return (float)(ToDouble(a, fb) + (fb - ToDouble(a, fb)) * t);
                case double db:
                    return ToDouble(a, db) + (db - ToDouble(a, db)) * t;
                // Types other than Color, Vector2 and numbers don't move here: they hold the start
                // value until t reaches 1, then jump to the end. Godot interpolates Vector3, Rect2
                // and the other math types.
                default:
                    return t >= 1 ? to : from;
            }
        }

        private static double ToDouble(object value, double fallback) =>
            value is IConvertible ? Convert.ToDouble(value) : fallback;
    }
}
