// Stand-in for the Godot engine's C# API (GodotSharp): resources and their loader. `.tres` text
// resources are parsed (header, ext_resource, sub_resource, [resource]); the class is the
// script's. A PackedScene that has no packed content follows scene rule 1: loaded from
// res://.../Name.tscn it instantiates the C# class named Name (with Instantiate<T>() and no such
// class, a T). Images and audio that the repo lacks load as blank placeholders. Loads are cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public partial class Resource : RefCounted
    {
        public string ResourcePath { get; set; } = "";

        public void TakeOverPath(string path)
        {
            ResourcePath = path;
            ResourceLoader.Cache[path] = this;
        }

        /// <summary>A copy of this resource's members (its sub-resources shared unless asked for).</summary>
        public Resource Duplicate(bool subresources = false)
        {
            var copy = (Resource)MemberwiseClone();
            copy.ResourcePath = "";
            copy.CopyState(this, subresources);
            return copy;
        }

        internal virtual void CopyState(Resource from, bool subresources) { }
    }

    public partial class Texture : Resource { }
    public partial class Texture2D : Texture { }
    public partial class AudioStream : Resource { }
    public partial class Material : Resource { }
    public partial class StyleBox : Resource { }
    public partial class Noise : Resource { }

    public partial class FastNoiseLite : Noise
    {
        public int Seed { get; set; }
    }

    public partial class NoiseTexture2D : Texture2D
    {
        public Noise Noise { get; set; }
    }

    public partial class ShaderMaterial : Material
    {
        private Dictionary<string, Variant> parameters = new();

        /// <summary>A blank placeholder for a missing scene's material (missing art).</summary>
        internal bool IsPlaceholder;

        /// <summary>
        /// A placeholder's parameters that were never set read as blank art: a blank noise
        /// texture (a shader's resource inputs are textures; other values convert to defaults).
        /// </summary>
        public Variant GetShaderParameter(StringName param)
        {
            if (!parameters.TryGetValue(param, out var value) && IsPlaceholder)
                parameters[param] = value = new NoiseTexture2D { Noise = new FastNoiseLite() };
            return value;
        }

        public void SetShaderParameter(StringName param, Variant value) => parameters[param] = value;

        internal override void CopyState(Resource from, bool subresources) =>
            parameters = new Dictionary<string, Variant>(((ShaderMaterial)from).parameters);

        internal override void SetIndexed(string path, Variant value)
        {
            const string prefix = "shader_parameter/";
            if (path.StartsWith(prefix))
                SetShaderParameter(path.Substring(prefix.Length), value);
            else
                base.SetIndexed(path, value);
        }

        internal override Variant GetIndexed(string path)
        {
            const string prefix = "shader_parameter/";
            return path.StartsWith(prefix) ? GetShaderParameter(path.Substring(prefix.Length)) : base.GetIndexed(path);
        }
    }

    public partial class StyleBoxFlat : StyleBox
    {
        public Color BgColor { get; set; } = new(0.6f, 0.6f, 0.6f);
        public Color BorderColor { get; set; } = new(0.8f, 0.8f, 0.8f);
        public int BorderWidthBottom { get; set; }
        public int BorderWidthLeft { get; set; }
        public int BorderWidthRight { get; set; }
        public int BorderWidthTop { get; set; }
    }

    public partial class InputEvent : Resource { }
    public partial class InputEventJoypadButton : InputEvent { }
    public partial class InputEventJoypadMotion : InputEvent { }

    /// <summary>An input action pressed or released, as the engine sends it to _Input.</summary>
    public partial class InputEventAction : InputEvent
    {
        public StringName Action { get; set; } = "";
        public bool Pressed { get; set; }
    }

    public partial class PackedScene : Resource
    {
        public enum GenEditState { Disabled = 0, Instance = 1, Main = 2, MainInherited = 3 }

        private sealed class PackedNode
        {
            public Type Type;
            public string Name;
            public int Parent = -1;
            public string InstancePath;
            public Vector2? Position;
            public bool Unique;
            public List<(MemberInfo Member, Resource Value)> Resources;
        }

        private List<PackedNode> packed;

        /// <summary>
        /// Packs a node and the descendants it owns, with their unique-name marks and the resources set
        /// on their exported members; an owned node that is itself an instanced scene is kept as that
        /// instance, with the nodes added under it.
        /// </summary>
        public Error Pack(Node path)
        {
            packed = new List<PackedNode>();
            PackNode(path, path, -1);
            return Error.Ok;
        }

        private void PackNode(Node node, Node root, int parent)
        {
            var entry = new PackedNode
            {
                Type = node.GetType(),
                Name = node.Name,
                Parent = parent,
                InstancePath = node != root && !string.IsNullOrEmpty(node.SceneFilePath) ? node.SceneFilePath : null,
                Position = node is Node2D n2d ? n2d.Position : null,
                Unique = node.UniqueNameInOwner,
                Resources = Node.ExportedMembers(node.GetType())
                    .Select(m => (m, Node.ExportedValue(m, node) as Resource))
                    .Where(m => m.Item2 != null).ToList(),
            };
            packed.Add(entry);
            int index = packed.Count - 1;
            foreach (var child in node.Children)
                if (child.Owner == root)
                    PackNode(child, root, index);
        }

        public Node Instantiate(GenEditState editState = GenEditState.Disabled) => Instantiate<Node>(editState);

        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class
        {
            Node root = packed != null ? InstantiatePacked() : InstantiateByRule(typeof(T));
            if (root == null)
                return null;
            root.SceneFilePath = ResourcePath;
            root._Notification((int)Node.NotificationSceneInstantiated);
            return (T)(object)root;
        }

        private Node InstantiatePacked()
        {
            var nodes = new List<Node>();
            foreach (var entry in packed)
            {
                Node node = entry.InstancePath != null
                    ? ResourceLoader.Load<PackedScene>(entry.InstancePath).Instantiate<Node>()
                    : (Node)Activator.CreateInstance(entry.Type);
                node.Name = entry.Name;
                if (entry.Position is Vector2 position && node is Node2D n2d)
                    n2d.Position = position;
                node.UniqueNameInOwner = entry.Unique;
                foreach (var (member, value) in entry.Resources)
                    Node.SetExported(member, node, value);
                if (entry.Parent >= 0)
                {
                    nodes[entry.Parent].AddChild(node);
                    node.Owner = nodes[0];
                }
                nodes.Add(node);
            }
            return nodes[0];
        }

        /// <summary>Scene rule 1: the C# class named like the scene file, else the type asked for.</summary>
        private Node InstantiateByRule(Type asked)
        {
            string name = Path.GetFileNameWithoutExtension(ResourcePath);
            Type type = ClassDB.FindScriptClass(name, typeof(Node)) ?? (asked.IsAbstract || !typeof(Node).IsAssignableFrom(asked) ? typeof(Node) : asked);
            var node = (Node)Activator.CreateInstance(type);
            node.Name = name;
            node.FromMissingScene = true;
            return node;
        }

        /// <summary>Instances a script class as its own scene (scene rule 1), for nodes that a missing scene would hold.</summary>
        internal static Node InstantiateScript(Type type, string name)
        {
            var node = (Node)Activator.CreateInstance(type);
            node.Name = name;
            node.FromMissingScene = true;
            node.SceneFilePath = "res://" + type.Name + ".tscn";
            node._Notification((int)Node.NotificationSceneInstantiated);
            return node;
        }
    }

    /// <summary>Finds the C# classes of the running game by name, as Godot finds a script's class.</summary>
    internal static class ClassDB
    {
        private static Dictionary<string, List<Type>> byName;

        public static Type FindScriptClass(string name, Type baseType)
        {
            if (byName == null)
            {
                byName = new Dictionary<string, List<Type>>();
                LoadGameAssemblies();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types.Where(t => typeof(GodotObject).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
                    {
                        if (!byName.TryGetValue(t.Name, out var list))
                            byName[t.Name] = list = new List<Type>();
                        list.Add(t);
                    }
                }
            }
            if (!byName.TryGetValue(name, out var candidates))
                return null;
            // The game's own class wins over an engine class of the same name.
            return candidates.Where(baseType.IsAssignableFrom).OrderBy(t => t.Assembly == typeof(GodotObject).Assembly ? 1 : 0).FirstOrDefault();
        }

        internal static void Reset() => byName = null;

        /// <summary>Loads the assemblies beside the host that are built against this API (the game's scripts).</summary>
        private static void LoadGameAssemblies()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (loaded.Contains(name.Name) || name.Name.StartsWith("System.") || name.Name.StartsWith("Microsoft.") || name.Name.StartsWith("xunit"))
                        continue;
                    Assembly.Load(name);
                    loaded.Add(name.Name);
                }
                catch (Exception) { }
            }
        }
    }

    public static class ResourceLoader
    {
        public enum CacheMode { Ignore = 0, Reuse = 1, Replace = 2 }

        internal static readonly Dictionary<string, Resource> Cache = new();

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".svg", ".webp" };
        private static readonly string[] AudioExtensions = { ".wav", ".ogg", ".mp3" };

        public static Resource Load(string path, string typeHint = "", CacheMode cacheMode = CacheMode.Reuse) =>
            Load<Resource>(path, typeHint, cacheMode);

        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
        {
            if (cacheMode != CacheMode.Ignore && Cache.TryGetValue(path, out var cached))
                return cached as T;
            var resource = LoadUncached(path, typeof(T));
            if (resource == null)
            {
                GD.PrintErr($"Failed loading resource: {path}.");
                return null;
            }
            resource.ResourcePath = path;
            if (cacheMode != CacheMode.Ignore)
                Cache[path] = resource;
            return resource as T;
        }

        private static Resource LoadUncached(string path, Type asked)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            string file = ProjectSettings.GlobalizePath(path);
            if (extension == ".tscn")
                return new PackedScene();
            if (ImageExtensions.Contains(extension))
                return new Texture2D();
            if (AudioExtensions.Contains(extension))
                return new AudioStream();
            if (extension == ".remap")
                return LoadUncached(path.Substring(0, path.Length - ".remap".Length), asked);
            if (extension == ".tres" && File.Exists(file))
                return TextResource.Parse(File.ReadAllText(file), path);
            return null;
        }
    }

    public static class GD
    {
        public static Resource Load(string path) => ResourceLoader.Load(path);

        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);

        public static void Print(string what) => Console.WriteLine(what);

        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what.Select(w => w?.ToString() ?? "<null>")));

        public static void PrintErr(string what) => Console.Error.WriteLine(what);

        public static void PushWarning(string message) => Console.Error.WriteLine("WARNING: " + message);

    }
}
