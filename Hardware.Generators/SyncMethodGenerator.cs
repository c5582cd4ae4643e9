using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Hardware.Generators
{
    /// <summary>
    /// Writes the synchronous twins of async methods. For a class marked [GenerateSyncMethods],
    /// every [GenerateSyncMethod] method that returns Task or Task&lt;T&gt; and whose name ends in
    /// Async gets a twin; for an interface so marked, every such method does. A twin has the name
    /// without Async, no CancellationToken parameters, void or T as its result, the same other
    /// modifiers, and the async body rewritten without awaits (<see cref="SyncBodyRewriter"/>).
    /// A method that already has a twin (same name, same number of non-token parameters) is left
    /// alone. Members are added in a partial declaration next to each source part, with that
    /// file's usings and namespace; a type whose declarations are not all partial gets nothing and
    /// a warning.
    /// </summary>
    [Generator(LanguageNames.CSharp)]
    public sealed class SyncMethodGenerator : IIncrementalGenerator
    {
        private static readonly DiagnosticDescriptor NotPartial = new DiagnosticDescriptor(
            "HG0001", "Type needs generated sync methods but is not partial",
            "'{0}' needs generated sync methods ({1}) but it or a containing type is not declared partial",
            "Hardware.Generators", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        /// <inheritdoc />
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            context.RegisterPostInitializationOutput(post =>
            {
                post.AddEmbeddedAttributeDefinition();
                post.AddSource(AttributeSource.HintName, AttributeSource.Text);
            });

            var types = context.SyntaxProvider.ForAttributeWithMetadataName(
                AttributeSource.GenerateSyncMethodsName,
                static (node, _) => node is ClassDeclarationSyntax or InterfaceDeclarationSyntax or StructDeclarationSyntax or RecordDeclarationSyntax,
                static (ctx, cancellationToken) => Generate((INamedTypeSymbol)ctx.TargetSymbol, ctx.SemanticModel.Compilation, cancellationToken));

            context.RegisterSourceOutput(types, static (spc, result) =>
            {
                foreach (var diagnostic in result.Diagnostics)
                {
                    spc.ReportDiagnostic(diagnostic);
                }
                foreach (var file in result.Files)
                {
                    spc.AddSource(file.HintName, file.Source);
                }
            });
        }

        private static TypeResult Generate(INamedTypeSymbol type, Compilation compilation, System.Threading.CancellationToken cancellationToken)
        {
            var diagnostics = new List<Diagnostic>();
            var membersByPart = new Dictionary<TypeDeclarationSyntax, List<string>>();
            var generatedSignatures = new HashSet<string>();
            var generatedNames = new List<string>();
            bool partial = true;
            for (var current = type; current != null; current = current.ContainingType)
            {
                partial &= current.DeclaringSyntaxReferences.All(r => r.GetSyntax(cancellationToken) is not TypeDeclarationSyntax declaration
                    || declaration.Modifiers.Any(SyntaxKind.PartialKeyword));
            }

            foreach (var method in type.GetMembers().OfType<IMethodSymbol>())
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!AsyncSymbols.IsGeneratedFor(type, method)
                    || method.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax(cancellationToken) is not MethodDeclarationSyntax syntax
                    || syntax.Parent is not TypeDeclarationSyntax part)
                {
                    continue;
                }
                string syncName = AsyncSymbols.SyncName(syntax.Identifier.ValueText);
                int count = AsyncSymbols.NonTokenParameterCount(method);
                bool exists = type.GetMembers().OfType<IMethodSymbol>()
                    .Any(m => m.Name.Split('.').Last() == syncName && m.Arity == method.Arity && AsyncSymbols.NonTokenParameterCount(m) == count);
                string signature = syntax.ExplicitInterfaceSpecifier + syncName + "`" + method.Arity + "(" + string.Join(",",
                    method.Parameters.Where(p => !AsyncSymbols.IsCancellationToken(p.Type)).Select(p => p.Type.ToDisplayString())) + ")";
                if (exists || !generatedSignatures.Add(signature))
                {
                    continue;
                }

                generatedNames.Add(syncName);
                if (!partial)
                {
                    continue;
                }
                var model = compilation.GetSemanticModel(syntax.SyntaxTree);
                if (!membersByPart.TryGetValue(part, out var members))
                {
                    membersByPart[part] = members = new List<string>();
                }
                members.Add(GenerateMethod(method, syntax, syncName, model, diagnostics));
            }

            if (!partial && generatedNames.Count > 0)
            {
                // A partial declaration of a non-partial type would not compile: emit nothing.
                diagnostics.Add(Diagnostic.Create(NotPartial, type.Locations.FirstOrDefault(), type.ToDisplayString(), string.Join(", ", generatedNames)));
            }

            string baseHint = Regex.Replace(type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat).Replace("global::", ""), @"[^\w.]+", "_");
            var files = membersByPart.Select((entry, index) => new GeneratedFile(
                baseHint + (index == 0 ? "" : "." + index) + ".SyncMethods.g.cs",
                GenerateFile(entry.Key, entry.Value)));
            return new TypeResult(files.ToImmutableArray(), diagnostics.ToImmutableArray());
        }

        /// <summary>
        /// The file for one source part: the source file's usings, its namespaces (with their own
        /// usings) and partial declarations of the containing types around the members.
        /// </summary>
        private static string GenerateFile(TypeDeclarationSyntax part, List<string> members)
        {
            var text = new StringBuilder("// <auto-generated/>\n#nullable enable\n\n");
            var root = (CompilationUnitSyntax)part.SyntaxTree.GetRoot();
            AppendUsings(text, root.Externs, root.Usings, "");

            var closing = new Stack<string>();
            foreach (var ancestor in part.AncestorsAndSelf().Reverse())
            {
                string indent = IndentOf(ancestor);
                switch (ancestor)
                {
                    case FileScopedNamespaceDeclarationSyntax fileScoped:
                        text.Append("namespace ").Append(fileScoped.Name).Append(";\n\n");
                        AppendUsings(text, fileScoped.Externs, fileScoped.Usings, "");
                        break;
                    case NamespaceDeclarationSyntax block:
                        text.Append(indent).Append("namespace ").Append(block.Name).Append('\n').Append(indent).Append("{\n");
                        AppendUsings(text, block.Externs, block.Usings, indent + "    ");
                        closing.Push(indent + "}\n");
                        break;
                    case TypeDeclarationSyntax declaration:
                        string keyword = declaration is RecordDeclarationSyntax record
                            ? "record" + (record.ClassOrStructKeyword.IsKind(SyntaxKind.None) ? "" : " " + record.ClassOrStructKeyword.Text)
                            : declaration.Keyword.Text;
                        text.Append(indent).Append("partial ").Append(keyword).Append(' ').Append(declaration.Identifier.Text)
                            .Append(declaration.TypeParameterList).Append('\n').Append(indent).Append("{\n");
                        closing.Push(indent + "}\n");
                        break;
                }
            }
            text.Append(string.Join("\n", members));
            while (closing.Count > 0)
            {
                text.Append(closing.Pop());
            }
            return text.ToString();
        }

        /// <summary>The text of one sync twin, with its documentation comment.</summary>
        private static string GenerateMethod(IMethodSymbol method, MethodDeclarationSyntax syntax, string syncName, SemanticModel model, List<Diagnostic> diagnostics)
        {
            var droppedTokens = new HashSet<IParameterSymbol>(SymbolEqualityComparer.Default);
            var changedDelegates = new Dictionary<IParameterSymbol, string>(SymbolEqualityComparer.Default);
            var parameters = new List<string>();
            foreach (var declared in syntax.ParameterList.Parameters)
            {
                var parameterSyntax = declared;
                var parameter = model.GetDeclaredSymbol(parameterSyntax);
                if (parameter == null)
                {
                    continue;
                }
                if (AsyncSymbols.IsCancellationToken(parameter.Type))
                {
                    droppedTokens.Add(parameter);
                    continue;
                }
                var newType = parameterSyntax.Type == null ? null : SyncDelegateType(parameterSyntax.Type);
                if (newType != null)
                {
                    string newName = AsyncSymbols.SyncName(parameterSyntax.Identifier.ValueText);
                    changedDelegates[parameter] = newName;
                    parameterSyntax = parameterSyntax.WithType(newType.WithTriviaFrom(parameterSyntax.Type!))
                        .WithIdentifier(SyntaxFactory.Identifier(newName).WithTriviaFrom(parameterSyntax.Identifier));
                }
                parameters.Add(parameterSyntax.WithoutTrivia().ToFullString());
            }

            string indent = IndentOf(syntax);
            var text = new StringBuilder();
            text.Append(Documentation(syntax, droppedTokens, changedDelegates));
            text.Append(indent);
            foreach (var modifier in syntax.Modifiers.Where(m => !m.IsKind(SyntaxKind.AsyncKeyword)))
            {
                text.Append(modifier.Text).Append(' ');
            }
            text.Append(SyncReturnType(syntax.ReturnType, method)).Append(' ')
                .Append(syntax.ExplicitInterfaceSpecifier).Append(syncName).Append(syntax.TypeParameterList)
                .Append('(').Append(string.Join(", ", parameters)).Append(')');
            foreach (var constraint in syntax.ConstraintClauses)
            {
                text.Append(' ').Append(constraint.WithoutTrivia().ToFullString());
            }

            var rewriter = new SyncBodyRewriter(model, method, droppedTokens, changedDelegates);
            if (syntax.Body != null)
            {
                text.Append('\n').Append(indent).Append(rewriter.RewriteBlock(syntax.Body).WithoutLeadingTrivia().WithoutTrailingTrivia().ToFullString()).Append('\n');
            }
            else if (syntax.ExpressionBody != null)
            {
                var body = rewriter.RewriteArrow(syntax.ExpressionBody);
                text.Append(body is BlockSyntax ? " { }\n" : " " + body.WithoutTrivia().ToFullString() + ";\n");
            }
            else
            {
                text.Append(";\n");
            }
            diagnostics.AddRange(rewriter.Diagnostics);
            return text.ToString();
        }

        /// <summary>
        /// void for Task, T for Task&lt;T&gt;. T is copied from the syntax so that tuple element
        /// names and nullable annotations stay as written.
        /// </summary>
        private static string SyncReturnType(TypeSyntax returnType, IMethodSymbol method)
        {
            var name = returnType switch
            {
                QualifiedNameSyntax qualified => qualified.Right,
                AliasQualifiedNameSyntax aliased => aliased.Name,
                _ => returnType,
            };
            switch (name)
            {
                case IdentifierNameSyntax { Identifier.ValueText: "Task" }:
                    return "void";
                case GenericNameSyntax { Identifier.ValueText: "Task", TypeArgumentList.Arguments.Count: 1 } generic:
                    return generic.TypeArgumentList.Arguments[0].WithoutTrivia().ToFullString();
                default:
                    return method.ReturnType is INamedTypeSymbol { Arity: 1 } task
                        ? task.TypeArguments[0].ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)
                        : "void";
            }
        }

        /// <summary>
        /// Func&lt;…, Task&lt;T&gt;&gt; becomes Func&lt;…, T&gt; and Func&lt;…, Task&gt; becomes
        /// Action&lt;…&gt;; null for any other type.
        /// </summary>
        private static TypeSyntax? SyncDelegateType(TypeSyntax type)
        {
            if (type is not GenericNameSyntax { Identifier.ValueText: "Func" } func)
            {
                return null;
            }
            var arguments = func.TypeArgumentList.Arguments;
            switch (arguments.Last())
            {
                case GenericNameSyntax { Identifier.ValueText: "Task", TypeArgumentList.Arguments.Count: 1 } task:
                    return func.WithTypeArgumentList(func.TypeArgumentList.WithArguments(arguments.Replace(arguments.Last(), task.TypeArgumentList.Arguments[0])));
                case IdentifierNameSyntax { Identifier.ValueText: "Task" }:
                    var rest = arguments.RemoveAt(arguments.Count - 1);
                    return rest.Count == 0
                        ? SyntaxFactory.IdentifierName("Action")
                        : SyntaxFactory.GenericName(SyntaxFactory.Identifier("Action"), SyntaxFactory.TypeArgumentList(rest));
                default:
                    return null;
            }
        }

        /// <summary>
        /// The method's /// documentation lines without the param tags of the dropped tokens and
        /// with the renamed delegate parameters. Read as text because, unless the project writes a
        /// documentation file, the parser keeps them as plain comments.
        /// </summary>
        private static string Documentation(MethodDeclarationSyntax syntax, ISet<IParameterSymbol> droppedTokens, IDictionary<IParameterSymbol, string> renamed)
        {
            var lines = syntax.GetLeadingTrivia().ToFullString().Split('\n')
                .Where(line => line.TrimStart().StartsWith("///"))
                .Select(line => line.TrimEnd('\r') + "\n");
            string text = string.Concat(lines);
            foreach (var token in droppedTokens)
            {
                text = Regex.Replace(text, @"[ \t]*///[ \t]*<param name=""" + Regex.Escape(token.Name) + @""">(?:(?!</param>).)*</param>[ \t]*\n", "", RegexOptions.Singleline);
                text = Regex.Replace(text, @"<paramref name=""" + Regex.Escape(token.Name) + @"""\s*/>", "<c>" + token.Name + "</c>");
            }
            foreach (var entry in renamed)
            {
                text = text.Replace("name=\"" + entry.Key.Name + "\"", "name=\"" + entry.Value + "\"");
            }
            return text;
        }

        private static void AppendUsings(StringBuilder text, SyntaxList<ExternAliasDirectiveSyntax> externs, SyntaxList<UsingDirectiveSyntax> usings, string indent)
        {
            foreach (var directive in externs)
            {
                text.Append(indent).Append(directive.WithoutTrivia().ToFullString()).Append('\n');
            }
            foreach (var directive in usings.Where(u => u.GlobalKeyword.IsKind(SyntaxKind.None)))
            {
                text.Append(indent).Append(directive.WithoutTrivia().ToFullString()).Append('\n');
            }
            if (externs.Count + usings.Count > 0)
            {
                text.Append('\n');
            }
        }

        /// <summary>The whitespace that starts the node's first line.</summary>
        private static string IndentOf(SyntaxNode node)
        {
            var trivia = node.GetLeadingTrivia();
            int lastLineEnd = -1;
            for (int i = 0; i < trivia.Count; i++)
            {
                if (trivia[i].IsKind(SyntaxKind.EndOfLineTrivia) || trivia[i].IsKind(SyntaxKind.SingleLineDocumentationCommentTrivia))
                {
                    lastLineEnd = i;
                }
            }
            return lastLineEnd + 1 < trivia.Count && trivia[lastLineEnd + 1].IsKind(SyntaxKind.WhitespaceTrivia)
                ? trivia[lastLineEnd + 1].ToString()
                : "";
        }

        private sealed class GeneratedFile
        {
            public GeneratedFile(string hintName, string source)
            {
                HintName = hintName;
                Source = source;
            }

            public string HintName { get; }

            public string Source { get; }
        }

        private sealed class TypeResult
        {
            public TypeResult(ImmutableArray<GeneratedFile> files, ImmutableArray<Diagnostic> diagnostics)
            {
                Files = files;
                Diagnostics = diagnostics;
            }

            public ImmutableArray<GeneratedFile> Files { get; }

            public ImmutableArray<Diagnostic> Diagnostics { get; }
        }
    }
}
