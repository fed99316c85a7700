// Stand-in for the Godot engine's C# API (GodotSharp): the node tree. Names and paths, Godot 4's
// order of callbacks (ENTER_TREE top-down with _EnterTree before _Notification; READY bottom-up
// with _Ready before _Notification), QueueFree at the end of the frame, and scene rule 3 (an
// exported node reference left null is the scene's own node of that type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Godot.Collections;

namespace Godot
{
    public partial class Node : GodotObject
    {
        public const long NotificationEnterTree = 10;
        public const long NotificationExitTree = 11;
        public const long NotificationReady = 13;
        public const long NotificationSceneInstantiated = 20;
        public const long NotificationWMCloseRequest = 1006;

        public enum InternalMode { Disabled = 0, Front = 1, Back = 2 }

        private readonly List<Node> children = new();
        private Node parent;
        private SceneTree tree;
        private bool ready;
        private bool processEnabled = true;
        private StringName name = "";
        internal bool QueuedForDeletion;

        /// <summary>Made by the scene rules for a scene the project lacks (rules 1 and 2).</summary>
        internal bool FromMissingScene;

        public StringName Name
        {
            get => name;
            set => name = value ?? "";
        }

        public Node Owner { get; set; }

        public string SceneFilePath { get; set; } = "";

        /// <summary>Found from anywhere in its owner's scene as <c>%Name</c>.</summary>
        public bool UniqueNameInOwner { get; set; }

        public virtual void _EnterTree() { }
        public virtual void _ExitTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _PhysicsProcess(double delta) { }
        public virtual void _Input(InputEvent @event) { }

        public SceneTree GetTree() => tree;

        public bool IsInsideTree() => tree != null;

        public Node GetParent() => parent;

        /// <summary>
        /// Uses "as", so a parent of the wrong type gives null here, whereas Godot's
        /// GetParent&lt;T&gt; casts and throws InvalidCastException; Godot keeps the
        /// null-on-mismatch form for GetParentOrNull&lt;T&gt;.
        /// </summary>
        public T GetParent<T>() where T : class => parent as T;

        public int GetChildCount(bool includeInternal = false) => children.Count;

        public Node GetChild(int idx, bool includeInternal = false)
        {
            if (idx < 0)
                idx += children.Count;
            if (idx < 0 || idx >= children.Count)
            {
                GD.PrintErr($"Index p_index = {idx} is out of bounds (children: {children.Count}).");
                return null;
            }
            return children[idx];
        }

        public Array<Node> GetChildren(bool includeInternal = false) => new(children);

        public double GetPhysicsProcessDeltaTime() => Engine.PhysicsDelta;

        public void SetProcess(bool enable) => processEnabled = enable;

        public Tween CreateTween() => GetTree().CreateTween(this);

        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            if (node == null || node.IsFreed)
            {
                GD.PrintErr("Cannot add a null or freed node as a child.");
                return;
            }
            if (node.parent != null)
            {
                GD.PrintErr($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node.parent.Name}'.");
                return;
            }
            node.Name = UniqueName(node, node.Name);
            node.parent = this;
            children.Add(node);
            if (tree != null)
            {
                node.PropagateEnterTree(tree);
                node.PropagateReady();
            }
        }

        public void RemoveChild(Node node)
        {
            if (node == null || node.parent != this)
            {
                GD.PrintErr("Cannot remove a node that is not a child.");
                return;
            }
            if (tree != null)
                node.PropagateExitTree();
            children.Remove(node);
            node.parent = null;
        }

        public void MoveChild(Node childNode, int toIndex)
        {
            // For a node that is not a child, this returns silently, and an index out of range is
            // clamped, so 9 among 3 children puts the node last. Godot prints an error and leaves
            // the order unchanged in both cases.
            if (childNode?.parent != this)
                return;
            children.Remove(childNode);
            if (toIndex < 0)
                toIndex += children.Count + 1;
            children.Insert(Math.Clamp(toIndex, 0, children.Count), childNode);
        }

        public void QueueFree()
        {
            if (IsFreed || QueuedForDeletion)
                return;
            QueuedForDeletion = true;
            Engine.QueueDelete(this);
        }

        internal override void OnFree()
        {
            parent?.RemoveChild(this);
            foreach (var child in children.ToArray())
                child.Free();
        }

        public Node GetNode(NodePath path)
        {
            var node = GetNodeOrNull(path);
            if (node == null)
                GD.PrintErr($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");
            return node;
        }

        public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

        public Node GetNodeOrNull(NodePath path)
        {
            string text = path?.ToString() ?? "";
            Node current = this;
            if (text.StartsWith("/"))
            {
                current = GetTree().Root;
                var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0] != current.Name)
                    return null;
                text = string.Join("/", parts.Skip(1));
            }
            foreach (var part in text.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".")
                    continue;
                current = part == ".." ? current.parent
                    : part.StartsWith("%") ? (current.Owner ?? current).FindUnique(part.Substring(1))
                    : current.children.FirstOrDefault(c => c.Name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        public NodePath GetPath()
        {
            var names = new List<string>();
            for (var n = this; n != null; n = n.parent)
                names.Insert(0, n.Name);
            // A node outside the tree gets a path of its ancestors' names without the leading
            // slash, for example "Parent/Child". Godot instead prints an error and returns an
            // empty NodePath.
            return (tree != null ? "/" : "") + string.Join("/", names);
        }

        public void PropagateNotification(int what)
        {
            Engine.Guard(() => _Notification(what));
            foreach (var child in children.ToArray())
                child.PropagateNotification(what);
        }

        private string UniqueName(Node node, string wanted)
        {
            if (string.IsNullOrEmpty(wanted))
                wanted = "@" + node.GetType().Name + "@" + node.GetInstanceId();
            string candidate = wanted;
            for (int i = 2; children.Any(c => c != node && c.Name == candidate); i++)
                candidate = wanted + i;
            return candidate;
        }

        // Tree membership -------------------------------------------------------------------------

        private void PropagateEnterTree(SceneTree sceneTree)
        {
            if (tree != null)
                return;
            // Rule 3 runs on every entry into the tree, before _EnterTree, and fills only members
            // that are still null. It is not part of Godot, which leaves unset exports null.
            FillExportedNodes();
            tree = sceneTree;
            Engine.Guard(_EnterTree);
            Engine.Guard(() => _Notification((int)NotificationEnterTree));
            foreach (var child in children.ToArray())
                if (child.parent == this)
                    child.PropagateEnterTree(sceneTree);
        }

        private void PropagateReady()
        {
            foreach (var child in children.ToArray())
                if (child.parent == this && child.tree != null)
                    child.PropagateReady();
            if (ready || tree == null)
                return;
            ready = true;
            OnReadyInternal();
            Engine.Guard(_Ready);
            Engine.Guard(() => _Notification((int)NotificationReady));
        }

        private void PropagateExitTree()
        {
            foreach (var child in Enumerable.Reverse(children.ToArray()))
                child.PropagateExitTree();
            Engine.Guard(_ExitTree);
            Engine.Guard(() => _Notification((int)NotificationExitTree));
            tree = null;
        }

        internal virtual void OnReadyInternal() { }

        internal virtual void InternalProcess(double delta) { }

        internal virtual void InternalPhysicsProcess(double delta) { }

        internal void CollectInTreeOrder(List<Node> into)
        {
            into.Add(this);
            foreach (var child in children)
                child.CollectInTreeOrder(into);
        }

        internal void RunProcess(double delta)
        {
            if (!IsInstanceValid(this) || tree == null)
                return;
            InternalProcess(delta);
            if (processEnabled)
                Engine.Guard(() => _Process(delta));
        }

        internal void RunPhysicsProcess(double delta)
        {
            if (!IsInstanceValid(this) || tree == null)
                return;
            InternalPhysicsProcess(delta);
            Engine.Guard(() => _PhysicsProcess(delta));
        }

        internal IEnumerable<Node> Children => children;

        /// <summary>
        /// Scene rule 3: an exported node reference left null is the scene's own node of that type
        /// (its root, else the first of its nodes of that type); exported collections are empty.
        /// </summary>
        private void FillExportedNodes()
        {
            foreach (var member in ExportedMembers(GetType()))
            {
                Type type = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                if (ExportedValue(member, this) != null)
                    continue;
                object filled = null;
                if (typeof(Node).IsAssignableFrom(type))
                {
                    var sceneRoot = SceneRoot();
                    filled = type.IsInstanceOfType(sceneRoot) ? sceneRoot : sceneRoot.FirstOfType(type);
                }
                else if (Engine.IsCollection(type))
                {
                    filled = type.IsArray ? System.Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type);
                }
                if (filled != null)
                    SetExported(member, this, filled);
            }
        }

        internal static object ExportedValue(MemberInfo member, Node node) =>
            member is PropertyInfo property ? property.GetValue(node) : ((FieldInfo)member).GetValue(node);

        internal static void SetExported(MemberInfo member, Node node, object value)
        {
            if (member is PropertyInfo property && property.CanWrite)
                property.SetValue(node, value);
            else if (member is FieldInfo field)
                field.SetValue(node, value);
        }

        internal static IEnumerable<MemberInfo> ExportedMembers(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(GodotObject); t = t.BaseType)
                foreach (var member in t.GetFields(flags).Cast<MemberInfo>().Concat(t.GetProperties(flags)))
                    if (member.IsDefined(typeof(ExportAttribute), true))
                        yield return member;
        }

        /// <summary>The scene that holds this node: its owner, else the nearest instanced scene root above it.</summary>
        private Node SceneRoot()
        {
            if (Owner != null)
                return Owner;
            Node root = this;
            for (var n = this; n != null && n.tree == null; n = n.parent)
            {
                root = n;
                if (!string.IsNullOrEmpty(n.SceneFilePath))
                    break;
            }
            return root;
        }

        /// <summary>The node this one owns that is marked as a unique name, as the scene's <c>%Name</c> finds it.</summary>
        private Node FindUnique(string uniqueName, Node under = null)
        {
            foreach (var child in (under ?? this).children)
            {
                if (child.Owner == this && child.UniqueNameInOwner && child.Name == uniqueName)
                    return child;
                var found = FindUnique(uniqueName, child);
                if (found != null)
                    return found;
            }
            return null;
        }

        private Node FirstOfType(Type type)
        {
            foreach (var child in children)
            {
                if (type.IsInstanceOfType(child))
                    return child;
                var found = child.FirstOfType(type);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public partial class Viewport : Node { }

    public partial class Window : Viewport { }

    public partial class MainLoop : GodotObject { }
}
