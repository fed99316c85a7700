// Stand-in for the Godot engine's C# API (GodotSharp): the object model. Each GodotObject keeps one
// registry of signals behind its C# events, Connect, EmitSignal and ToSignal; calls and sets by
// name reach C# members (engine names are snake_case: "add_child" is AddChild).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    public enum Error
    {
        Ok = 0,
        Failed = 1,
        FileNotFound = 7,
        DoesNotExist = 33,
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute { }

    public enum PropertyHint { None = 0 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        /// <summary>
        /// The hint and hint string are discarded, whereas Godot's attribute keeps them for the
        /// editor.
        /// </summary>
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    public class GodotObject : IDisposable
    {
        public class SignalName { }

        public const long NotificationPostinitialize = 0;
        public const long NotificationPredelete = 1;

        private static ulong nextInstanceId = 1;
        private readonly ulong instanceId = nextInstanceId++;
        private readonly Dictionary<string, List<Connection>> signals = new();
        internal bool IsFreed;
        internal bool IsDisposed;

        private sealed class Connection
        {
            public Delegate Handler;
            public Action<Variant[]> Raw;
            public bool OneShot;
        }

        public GodotObject()
        {
            _Notification((int)NotificationPostinitialize);
        }

        public virtual void _Notification(int what) { }

        public ulong GetInstanceId() => instanceId;

        public static bool IsInstanceValid(GodotObject instance) =>
            instance != null && !instance.IsFreed && !instance.IsDisposed;

        public bool IsQueuedForDeletion() => this is Node node && node.QueuedForDeletion;

        public void Dispose()
        {
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        public void Free()
        {
            if (IsFreed)
                return;
            _Notification((int)NotificationPredelete);
            OnFree();
            IsFreed = true;
        }

        internal virtual void OnFree() { }

        // Signals -------------------------------------------------------------------------------

        protected void AddSignalHandler(StringName signal, Delegate handler)
        {
            // Each add appends a connection, so a handler added twice runs twice per emit, whereas
            // Godot refuses a second connection of the same callable and prints an error.
            if (handler != null)
                Connections(signal).Add(new Connection { Handler = handler });
        }

        protected void RemoveSignalHandler(StringName signal, Delegate handler)
        {
            // A handler that was never added is ignored silently, whereas Godot prints an error
            // for disconnecting a nonexistent connection.
            if (handler == null || !signals.TryGetValue(signal, out var list))
                return;
            int index = list.FindLastIndex(c => c.Handler != null && c.Handler.Equals(handler));
            if (index >= 0)
                list.RemoveAt(index);
        }

        private List<Connection> Connections(string signal)
        {
            if (!signals.TryGetValue(signal, out var list))
                signals[signal] = list = new List<Connection>();
            return list;
        }

        internal void ConnectRaw(string signal, Action<Variant[]> raw, bool oneShot) =>
            Connections(signal).Add(new Connection { Raw = raw, OneShot = oneShot });

        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            if (IsFreed || !signals.TryGetValue(signal, out var list) || list.Count == 0)
                return Error.Ok;
            foreach (var connection in list.ToArray())
            {
                if (!list.Contains(connection))
                    continue;
                if (connection.OneShot)
                    list.Remove(connection);
                Engine.Guard(() =>
                {
                    if (connection.Raw != null)
                        connection.Raw(args);
                    else if (!Callable.TargetFreed(connection.Handler))
                        Callable.Invoke(connection.Handler, args);
                });
            }
            return Error.Ok;
        }

        public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new SignalAwaiter(source, signal);

        // Calls and properties by name ------------------------------------------------------------

        public Variant CallDeferred(StringName method, params Variant[] args)
        {
            Engine.Defer(this, () => Call(method, args));
            return default;
        }

        public void SetDeferred(StringName property, Variant value) =>
            Engine.Defer(this, () => Set(property, value));

        public Variant Call(StringName method, params Variant[] args)
        {
            // Both the PascalCase form and the name as given are tried on every type, so
            // "my_method" also reaches a script's own MyMethod, which Godot's call would not find.
            string name = Engine.ToPascal(method);
            var candidates = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == name || m.Name == method.ToString()).ToList();
            var target = candidates.FirstOrDefault(m => m.GetParameters().Length == args.Length)
                         ?? candidates.FirstOrDefault(m => m.GetParameters().Length >= args.Length);
            if (target == null)
            {
                GD.PrintErr($"Method '{method}' not found on {GetType().Name}.");
                return default;
            }
            var parameters = target.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                values[i] = i < args.Length ? Variant.ConvertTo(args[i].Obj, parameters[i].ParameterType) : parameters[i].DefaultValue;
            try
            {
                return Variant.From(target.Invoke(this, values));
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Set(StringName property, Variant value) => SetIndexed(property.ToString(), value);

        internal virtual void SetIndexed(string path, Variant value)
        {
            var member = FindMember(path);
            if (member is PropertyInfo p)
                p.SetValue(this, Variant.ConvertTo(value.Obj, p.PropertyType));
            else if (member is FieldInfo f)
                f.SetValue(this, Variant.ConvertTo(value.Obj, f.FieldType));
            else
                GD.PrintErr($"Property '{path}' not found on {GetType().Name}.");
        }

        internal virtual Variant GetIndexed(string path)
        {
            var member = FindMember(path);
            if (member is PropertyInfo p)
                return Variant.From(p.GetValue(this));
            if (member is FieldInfo f)
                return Variant.From(f.GetValue(this));
            return default;
        }

        private MemberInfo FindMember(string name)
        {
            string pascal = Engine.ToPascal(name);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var member = (MemberInfo)type.GetProperty(pascal, flags | BindingFlags.DeclaredOnly)
                             ?? (MemberInfo)type.GetProperty(name, flags | BindingFlags.DeclaredOnly)
                             ?? (MemberInfo)type.GetField(pascal, flags | BindingFlags.DeclaredOnly)
                             ?? type.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (member != null)
                    return member;
            }
            return null;
        }

        public override string ToString() => $"<{GetType().Name}#{instanceId}>";
    }

    public class RefCounted : GodotObject { }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string value;
        public StringName(string name) { value = name ?? ""; }
        public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
        public static implicit operator string(StringName from) => from?.value;
        public bool IsEmpty => value.Length == 0;
        public bool Equals(StringName other) => other is not null && other.value == value;
        public override bool Equals(object obj) => obj is StringName s ? Equals(s) : obj is string str && str == value;
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(StringName a, StringName b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(StringName a, StringName b) => !(a == b);
        public override string ToString() => value;
    }

    public sealed class NodePath
    {
        private readonly string path;
        public NodePath(string path) { this.path = path ?? ""; }
        public static implicit operator NodePath(string from) => new NodePath(from);
        public static implicit operator string(NodePath from) => from?.path;
        public bool IsAbsolute() => path.StartsWith("/");
        public override string ToString() => path;
    }

    public readonly struct Callable
    {
        public Delegate Delegate { get; }

        private Callable(Delegate d) { Delegate = d; }

        public static Callable From(Action action) => new Callable(action);
        public static Callable From<T0>(Action<T0> action) => new Callable(action);

        internal bool IsTargetFreed => TargetFreed(Delegate);

        /// <summary>A call whose target object was freed is dropped, as Godot drops it.</summary>
        internal static bool TargetFreed(Delegate d) => d?.Target is GodotObject o && o.IsFreed;

        public Variant Call(params Variant[] args) => Variant.From(Invoke(Delegate, args));

        internal static object Invoke(Delegate handler, Variant[] args)
        {
            var parameters = handler.GetType().GetMethod("Invoke").GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                values[i] = i < args.Length ? Variant.ConvertTo(args[i].Obj, parameters[i].ParameterType) : null;
            try
            {
                return handler.DynamicInvoke(values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public interface IAwaiter<out TResult> : INotifyCompletion
    {
        bool IsCompleted { get; }
        TResult GetResult();
    }

    public class SignalAwaiter : IAwaiter<Variant[]>
    {
        private Action continuation;
        private Variant[] result;

        public SignalAwaiter(GodotObject source, StringName signal)
        {
            source.ConnectRaw(signal, args =>
            {
                result = args;
                IsCompleted = true;
                var next = continuation;
                continuation = null;
                next?.Invoke();
            }, true);
        }

        public bool IsCompleted { get; private set; }
        public Variant[] GetResult() => result;
        public void OnCompleted(Action action) => continuation = action;
        public IAwaiter<Variant[]> GetAwaiter() => this;
    }

    public struct Variant
    {
        /// <summary>
        /// Obj holds any .NET object unchanged, so an int stays an Int32 and a float stays a
        /// Single, whereas Godot stores every integer as a 64-bit long and every floating value as
        /// a double.
        /// </summary>
        public object Obj { get; }

        private Variant(object obj) { Obj = obj; }

        public static Variant From<T>(T value) => new Variant(value is Variant v ? v.Obj : value);

        /// <summary>Godot's conversions never fail: a value of another type gives the target's default.</summary>
        public T As<T>()
        {
            try
            {
                return (T)ConvertTo(Obj, typeof(T));
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
            {
                return default;
            }
        }

        public override string ToString() => Obj?.ToString() ?? "<null>";

        public static implicit operator Variant(bool from) => new Variant(from);
        public static implicit operator Variant(int from) => new Variant(from);
        public static implicit operator Variant(long from) => new Variant(from);
        public static implicit operator Variant(ulong from) => new Variant(from);
        public static implicit operator Variant(float from) => new Variant(from);
        public static implicit operator Variant(double from) => new Variant(from);
        public static implicit operator Variant(string from) => new Variant(from);
        public static implicit operator Variant(StringName from) => new Variant(from);
        public static implicit operator Variant(NodePath from) => new Variant(from);
        public static implicit operator Variant(Vector2 from) => new Variant(from);
        public static implicit operator Variant(Vector2I from) => new Variant(from);
        public static implicit operator Variant(Color from) => new Variant(from);
        public static implicit operator Variant(GodotObject from) => new Variant(from);

        public static explicit operator Color(Variant from) => from.As<Color>();
        public static explicit operator GodotObject(Variant from) => from.As<GodotObject>();
        public static explicit operator float(Variant from) => from.As<float>();
        public static explicit operator double(Variant from) => from.As<double>();
        public static explicit operator int(Variant from) => from.As<int>();
        public static explicit operator bool(Variant from) => from.As<bool>();
        public static explicit operator string(Variant from) => from.As<string>();
        public static explicit operator Vector2(Variant from) => from.As<Vector2>();

        internal static object ConvertTo(object value, Type type)
        {
            if (type == typeof(Variant))
                return new Variant(value);
            if (value is Variant v)
                value = v.Obj;
            if (value == null)
            {
                if (type == typeof(string))
                    return "";
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            if (type == typeof(StringName))
                return new StringName(value.ToString());
            if (type == typeof(NodePath))
                return new NodePath(value.ToString());
            if (type.IsEnum)
                return Enum.ToObject(type, System.Convert.ToInt64(value));
            // A double converted to int rounds to the nearest value with ties to even here (2.7
            // gives 3, 2.5 gives 2), whereas Godot truncates (2.7 gives 2).
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            if (value is System.Collections.IEnumerable items && type.IsArray)
            {
                var list = items.Cast<object>().ToList();
                var array = Array.CreateInstance(type.GetElementType(), list.Count);
                for (int i = 0; i < list.Count; i++)
                    array.SetValue(ConvertTo(list[i], type.GetElementType()), i);
                return array;
            }
            if (value is System.Collections.IEnumerable source && typeof(System.Collections.IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                var element = type.GetGenericArguments()[0];
                foreach (var item in source)
                    list.Add(ConvertTo(item, element));
                return list;
            }
            throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {type.Name}.");
        }
    }
}
