// Stand-in for Godot's source generators (NuGet Godot.SourceGenerators), whose output is bound to
// the native engine. For each [Signal] delegate XEventHandler it emits what the scripts use: the
// C# event X, kept in the object's signal registry, and a nested SignalName class (deriving from
// the base type's SignalName) with the constant X = "X".
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Godot.SourceGenerators
{
    [Generator]
    public class SignalGenerator : IIncrementalGenerator
    {
        private const string Suffix = "EventHandler";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            // The attribute is matched by the name as written, so an alias or other spelling is
            // missed, whereas Godot's generator resolves the attribute's type.
            var delegates = context.SyntaxProvider.CreateSyntaxProvider(
                    (node, _) => node is DelegateDeclarationSyntax d && d.AttributeLists
                        .SelectMany(l => l.Attributes)
                        .Any(a => a.Name.ToString() is "Signal" or "SignalAttribute" or "Godot.Signal"),
                    (ctx, _) => ctx.SemanticModel.GetDeclaredSymbol((DelegateDeclarationSyntax)ctx.Node) as INamedTypeSymbol)
                .Where(s => s != null && s.ContainingType != null && s.Name.EndsWith(Suffix));

            context.RegisterSourceOutput(delegates.Collect(), (spc, symbols) =>
            {
                foreach (var group in symbols.GroupBy(s => s.ContainingType, SymbolEqualityComparer.Default))
                {
                    var type = (INamedTypeSymbol)group.Key;
                    spc.AddSource(type.ToDisplayString().Replace('<', '_').Replace('>', '_') + ".Signals.g.cs", Emit(type, group.OrderBy(s => s.Name).ToList()));
                }
            });
        }

        private static string Emit(INamedTypeSymbol type, List<INamedTypeSymbol> signals)
        {
            var sb = new StringBuilder();
            var ns = type.ContainingNamespace;
            if (!ns.IsGlobalNamespace)
                sb.Append("namespace ").Append(ns.ToDisplayString()).Append(" {\n");

            var chain = new List<INamedTypeSymbol>();
            for (var t = type; t != null; t = t.ContainingType)
                chain.Insert(0, t);
            foreach (var t in chain)
                sb.Append("partial class ").Append(t.Name).Append(TypeParameters(t)).Append(" {\n");

            string baseName = type.BaseType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            sb.Append("public new class SignalName : ").Append(baseName).Append(".SignalName {\n");
            foreach (var s in signals)
            {
                string name = s.Name.Substring(0, s.Name.Length - Suffix.Length);
                sb.Append("public static readonly global::Godot.StringName ").Append(name).Append(" = \"").Append(name).Append("\";\n");
            }
            sb.Append("}\n");

            foreach (var s in signals)
            {
                string name = s.Name.Substring(0, s.Name.Length - Suffix.Length);
                sb.Append("public event ").Append(s.Name).Append(' ').Append(name)
                    .Append(" { add => AddSignalHandler(SignalName.").Append(name)
                    .Append(", value); remove => RemoveSignalHandler(SignalName.").Append(name).Append(", value); }\n");
            }

            foreach (var _ in chain)
                sb.Append("}\n");
            if (!ns.IsGlobalNamespace)
                sb.Append("}\n");
            return sb.ToString();
        }

        private static string TypeParameters(INamedTypeSymbol t) =>
            t.TypeParameters.Length == 0 ? "" : "<" + string.Join(", ", t.TypeParameters.Select(p => p.Name)) + ">";
    }
}
