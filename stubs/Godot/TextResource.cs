// Stand-in for the Godot engine's text resource loader: parses `.tres` files (header,
// ext_resource, sub_resource, [resource]; values: strings, numbers, bools, null, Color(),
// Vector2(), arrays and typed arrays, dictionaries, ExtResource(), SubResource()). The class of a
// resource is its script's C# class (named like the script file), else the engine type named.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Godot
{
    internal sealed class TextResource
    {
        private readonly string text;
        private readonly string path;
        private int pos;
        private readonly Dictionary<string, object> external = new();
        private readonly Dictionary<string, Resource> subResources = new();
        private readonly Dictionary<string, string> externalScripts = new();

        private TextResource(string text, string path)
        {
            this.text = text;
            this.path = path;
        }

        public static Resource Parse(string text, string path) => new TextResource(text, path).Parse();

        private Resource Parse()
        {
            Resource main = null;
            while (SkipSpace())
            {
                if (text[pos] != '[')
                    throw Error("expected a section");
                var (tag, attributes) = ReadHeader();
                var properties = ReadProperties();
                switch (tag)
                {
                    case "gd_resource":
                        break;
                    case "ext_resource":
                        string type = attributes.GetValueOrDefault("type", "");
                        // Only path locates the resource; Godot 4 first tries the uid attribute
                        // and falls back to path.
                        string extPath = attributes["path"];
                        if (type == "Script")
                            externalScripts[attributes["id"]] = extPath;
                        else
                            external[attributes["id"]] = ResourceLoader.Load<Resource>(extPath);
                        break;
                    case "sub_resource":
                        subResources[attributes["id"]] = Build(attributes.GetValueOrDefault("type", "Resource"), properties);
                        break;
                    case "resource":
                        main = Build(null, properties);
                        break;
                }
            }
            return main;
        }

        private Resource Build(string engineType, List<(string Key, object Value)> properties)
        {
            Type type = null;
            var script = properties.FirstOrDefault(p => p.Key == "script").Value as ScriptRef;
            if (script != null)
                type = ClassDB.FindScriptClass(Path.GetFileNameWithoutExtension(script.Path), typeof(Resource));
            type ??= engineType != null ? ClassDB.FindScriptClass(engineType, typeof(Resource)) : null;
            type ??= typeof(Resource);
            var resource = (Resource)Activator.CreateInstance(type);
            foreach (var (key, value) in properties)
            {
                // metadata/ entries are dropped here; Godot sets them as the resource's metadata.
                if (key == "script" || key.StartsWith("metadata/"))
                    continue;
                var member = FindMember(type, key);
                try
                {
                    if (member is PropertyInfo p && p.CanWrite)
                        p.SetValue(resource, Variant.ConvertTo(value, p.PropertyType));
                    else if (member is FieldInfo f)
                        f.SetValue(resource, Variant.ConvertTo(value, f.FieldType));
                    else
                        resource.SetIndexed(key, Variant.From(value));
                }
                catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
                {
                    GD.PrintErr($"{path}: cannot set '{key}' on {type.Name}: {e.Message}");
                }
            }
            return resource;
        }

        private static MemberInfo FindMember(Type type, string key)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var name in new[] { key, Engine.ToPascal(key) })
            {
                var member = (MemberInfo)type.GetProperty(name, flags) ?? type.GetField(name, flags);
                if (member != null)
                    return member;
            }
            return null;
        }

        // Reading ---------------------------------------------------------------------------------

        private sealed class ScriptRef
        {
            public string Path;
        }

        private (string Tag, Dictionary<string, string> Attributes) ReadHeader()
        {
            pos++;
            int end = text.IndexOf(']', pos);
            string inside = text.Substring(pos, end - pos);
            pos = end + 1;
            string tag = inside.Split(' ')[0];
            var attributes = new Dictionary<string, string>();
            int i = tag.Length;
            while (i < inside.Length)
            {
                while (i < inside.Length && inside[i] == ' ') i++;
                int eq = inside.IndexOf('=', i);
                if (eq < 0) break;
                string key = inside.Substring(i, eq - i).Trim();
                i = eq + 1;
                string value;
                if (inside[i] == '"')
                {
                    int close = inside.IndexOf('"', i + 1);
                    value = inside.Substring(i + 1, close - i - 1);
                    i = close + 1;
                }
                else
                {
                    int space = inside.IndexOf(' ', i);
                    if (space < 0) space = inside.Length;
                    value = inside.Substring(i, space - i);
                    i = space;
                }
                attributes[key] = value;
            }
            return (tag, attributes);
        }

        private List<(string, object)> ReadProperties()
        {
            var properties = new List<(string, object)>();
            while (SkipSpace() && text[pos] != '[')
            {
                int eq = text.IndexOf('=', pos);
                string key = text.Substring(pos, eq - pos).Trim();
                pos = eq + 1;
                properties.Add((key, ReadValue()));
            }
            return properties;
        }

        private bool SkipSpace()
        {
            while (pos < text.Length)
            {
                if (char.IsWhiteSpace(text[pos]))
                    pos++;
                else if (text[pos] == ';')
                    while (pos < text.Length && text[pos] != '\n') pos++;
                else
                    return true;
            }
            return false;
        }

        private object ReadValue()
        {
            SkipSpace();
            char c = text[pos];
            if (c == '"')
                return ReadString();
            if (c == '&' && text[pos + 1] == '"')
            {
                pos++;
                return ReadString();
            }
            if (c == '[')
                return ReadList(']');
            if (c == '{')
                return ReadDictionary();
            if (c == '-' || c == '+' || char.IsDigit(c) || c == '.')
                return ReadNumber();
            string word = ReadWord();
            switch (word)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
                case "inf": return double.PositiveInfinity;
                case "nan": return double.NaN;
            }
            if (word.StartsWith("Array[") || word == "Array")
            {
                if (word.StartsWith("Array[") && !word.EndsWith("]"))
                    ReadUntilClosingBracket();
                Expect('(');
                var items = ReadList(']');
                Expect(')');
                return items;
            }
            Expect('(');
            var args = new List<object>();
            while (SkipSpace() && text[pos] != ')')
            {
                args.Add(ReadValue());
                SkipSpace();
                if (text[pos] == ',') pos++;
            }
            pos++;
            return Construct(word, args);
        }

        private void ReadUntilClosingBracket()
        {
            int depth = 1;
            while (depth > 0)
            {
                char c = text[pos++];
                if (c == '[') depth++;
                else if (c == ']') depth--;
            }
        }

        private object Construct(string name, List<object> args)
        {
            float F(int i) => Convert.ToSingle(args[i], CultureInfo.InvariantCulture);
            switch (name)
            {
                case "ExtResource":
                    string id = (string)args[0];
                    if (externalScripts.TryGetValue(id, out var scriptPath))
                        return new ScriptRef { Path = scriptPath };
                    return external.GetValueOrDefault(id);
                case "SubResource":
                    return subResources.GetValueOrDefault((string)args[0]);
                case "Color":
                    return new Color(F(0), F(1), F(2), args.Count > 3 ? F(3) : 1);
                case "Vector2":
                    return new Vector2(F(0), F(1));
                case "Vector2i":
                    return new Vector2I(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]));
                // StringName and NodePath come back as plain strings, not as the Godot types.
                case "StringName":
                case "NodePath":
                    return args[0];
                // Constructors other than those above, such as Vector3, Rect2 or Transform2D,
                // throw a FormatException here, where Godot parses them.
                default:
                    if (name.StartsWith("Packed") && name.EndsWith("Array"))
                        return args.Count == 1 && args[0] is List<object> list ? list : args;
                    throw Error($"unknown constructor {name}");
            }
        }

        private List<object> ReadList(char close)
        {
            Expect('[');
            var items = new List<object>();
            while (SkipSpace() && text[pos] != close)
            {
                items.Add(ReadValue());
                SkipSpace();
                if (text[pos] == ',') pos++;
            }
            pos++;
            return items;
        }

        private Dictionary<object, object> ReadDictionary()
        {
            Expect('{');
            var items = new Dictionary<object, object>();
            while (SkipSpace() && text[pos] != '}')
            {
                var key = ReadValue();
                Expect(':');
                items[key] = ReadValue();
                SkipSpace();
                if (text[pos] == ',') pos++;
            }
            pos++;
            return items;
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            pos++;
            while (text[pos] != '"')
            {
                if (text[pos] == '\\')
                {
                    pos++;
                    sb.Append(text[pos] switch { 'n' => '\n', 't' => '\t', 'r' => '\r', _ => text[pos] });
                }
                else
                    sb.Append(text[pos]);
                pos++;
            }
            pos++;
            return sb.ToString();
        }

        private object ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] is '.' or '-' or '+'))
                pos++;
            string number = text.Substring(start, pos - start);
            if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long whole))
                return whole;
            return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private string ReadWord()
        {
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] is '_' or '[' or ']'))
            {
                if (text[pos] == '[' && text.Substring(start, pos - start) != "Array")
                    break;
                if (text[pos] == '[')
                {
                    pos++;
                    ReadUntilClosingBracket();
                    break;
                }
                pos++;
            }
            return text.Substring(start, pos - start);
        }

        private void Expect(char c)
        {
            SkipSpace();
            if (pos >= text.Length || text[pos] != c)
                throw Error($"expected '{c}'");
            pos++;
        }

        private Exception Error(string message) => new FormatException($"{path}: {message} at offset {pos}.");
    }
}
