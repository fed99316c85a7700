// Stand-in for the parts of the GodotUtilities library (firebelley) that src/GodotUtilities lacks:
// the [Node] and [Scene] attributes and the WireNodes() extension. WireNodes fills each [Node]
// member from its path (by default a child named like the member, else the scene's node of that
// unique name, %Name, wherever the scene places it); a node that a missing scene
// would hold is made there as a blank node of the member's type, a script class instanced as its
// own scene (scene rules 1 and 2).
using System;
using System.Linq;
using System.Reflection;
using Godot;

namespace GodotUtilities
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NodeAttribute : Attribute
    {
        public string NodePath { get; }

        public NodeAttribute(string nodePath = null) { NodePath = nodePath; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SceneAttribute : Attribute { }

    public static class ChildNodeAttributeExtension
    {
        public static void WireNodes(this Node n)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = n.GetType(); type != null && type != typeof(Node); type = type.BaseType)
            {
                // Shallower paths first, so a node that a deeper path goes through is made with its own type.
                var members = type.GetFields(flags | BindingFlags.DeclaredOnly).Cast<MemberInfo>()
                    .Concat(type.GetProperties(flags | BindingFlags.DeclaredOnly))
                    .Select(m => (Member: m, Attribute: m.GetCustomAttribute<NodeAttribute>()))
                    .Where(m => m.Attribute != null)
                    .OrderBy(m => (m.Attribute.NodePath ?? m.Member.Name).Count(c => c == '/'));
                foreach (var (member, attribute) in members)
                {
                    Type memberType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                    string path = attribute.NodePath ?? member.Name;
                    var node = n.GetNodeOrNull(path) ?? (path.Contains('/') ? null : n.GetNodeOrNull("%" + path))
                        ?? MakeNode(n, path, memberType);
                    if (member is FieldInfo field)
                        field.SetValue(n, node);
                    else
                        ((PropertyInfo)member).SetValue(n, node);
                }
            }
        }

        /// <summary>Scene rule 2: the node the scene would hold, made at the member's path.</summary>
        private static Node MakeNode(Node n, string path, Type type)
        {
            var owner = string.IsNullOrEmpty(n.SceneFilePath) && n.Owner != null ? n.Owner : n;
            int slash = path.LastIndexOf('/');
            Node parent = n;
            if (slash >= 0)
            {
                string parentPath = path.Substring(0, slash);
                parent = n.GetNodeOrNull(parentPath);
                if (parent == null)
                {
                    if (parentPath.StartsWith("/"))
                    {
                        GD.PrintErr($"Node not found: \"{path}\".");
                        return null;
                    }
                    parent = n;
                    foreach (var part in parentPath.Split('/'))
                    {
                        var next = parent.GetNodeOrNull(part);
                        if (next == null)
                        {
                            next = new Node { Name = part, FromMissingScene = true };
                            parent.AddChild(next);
                            next.Owner = owner;
                        }
                        parent = next;
                    }
                }
            }
            string name = path.Substring(slash + 1);
            Node node = type.Assembly == typeof(Node).Assembly
                ? (Node)Activator.CreateInstance(type)
                : PackedScene.InstantiateScript(type, name);
            node.Name = name;
            node.FromMissingScene = true;
            parent.AddChild(node);
            node.Owner = owner;
            return node;
        }
    }
}
