/*
 * Rewrites an async method's body or arrow expression into a synchronous one, working through a
 * Roslyn syntax rewriter whose Visit overrides query the semantic model on each original node
 * before rewriting the result of the base visit. RewriteBlock and RewriteArrow are the entry
 * points, and SyncValue turns each awaited or returned task expression into its synchronous value.
 * Two counters are raised and lowered around nested functions and decide how returns and awaits
 * inside them are treated. Converted marks a call already turned synchronous, and Splice marks a
 * block whose statements are lifted into the enclosing list. Warnings gather in Diagnostics for
 * the caller to report.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Hardware.Generators
{
    /// <summary>
    /// Rewrites the body of an async method into the body of its synchronous twin: awaits,
    /// <c>async</c> and <c>.ConfigureAwait(..)</c> go away, <c>x.FooAsync(a, ct)</c> becomes
    /// <c>x.Foo(a)</c> when Foo exists or is generated, <c>Task.Delay(n)</c> becomes
    /// <c>Thread.Sleep(n)</c>, <c>Task.FromResult(v)</c> becomes <c>v</c>, <c>return Task.CompletedTask</c>
    /// becomes <c>return;</c>, and the dropped cancellation tokens become <c>default</c>.
    /// The semantic model is asked about the original nodes, so each Visit method looks at the
    /// original node first and then rewrites the result of the base visit.
    /// </summary>
    internal sealed class SyncBodyRewriter : CSharpSyntaxRewriter
    {
        /// <summary>Warning reported when an awaited value has no synchronous form and is waited on.</summary>
        public static readonly DiagnosticDescriptor BlockingWait = new DiagnosticDescriptor(
            "HG0002", "Awaited expression has no synchronous form",
            "The sync twin of '{0}' waits on '{1}' with GetAwaiter().GetResult() because it has no synchronous form",
            "Hardware.Generators", DiagnosticSeverity.Warning, isEnabledByDefault: true);

        /// <summary>
        /// SyncValue returns a node with this mark as it is, instead of wrapping it in
        /// GetAwaiter().GetResult().
        /// </summary>
        private static readonly SyntaxAnnotation Converted = new SyntaxAnnotation("Hardware.Generators.Converted");
        /// <summary>
        /// Flatten lifts the statements of a block with this mark into the parent block or switch
        /// section; elsewhere, for example as the body of a brace-less if, the block stays and
        /// keeps that statement valid.
        /// </summary>
        private static readonly SyntaxAnnotation Splice = new SyntaxAnnotation("Hardware.Generators.Splice");

        private readonly SemanticModel model;
        private readonly IMethodSymbol method;
        private readonly ISet<IParameterSymbol> droppedTokens;
        private readonly IDictionary<IParameterSymbol, string> changedDelegates;
        private readonly bool returnsVoid;
        /// <summary>
        /// Counts the lambdas, anonymous methods and local functions being visited;
        /// VisitReturnStatement rewrites a return only when this is zero, meaning it belongs to the
        /// method itself.
        /// </summary>
        private int nesting;
        /// <summary>
        /// Counts enclosing async lambdas that stay async; while it is above zero, awaits, await
        /// statements and invocations are left as written.
        /// </summary>
        private int keepAwaits;

        /// <summary>Creates a rewriter for one method.</summary>
        /// <param name="model">Semantic model of the method's syntax tree.</param>
        /// <param name="method">The async method.</param>
        /// <param name="droppedTokens">Its cancellation-token parameters.</param>
        /// <param name="changedDelegates">Its Func&lt;Task…&gt; parameters, with their new names.</param>
        public SyncBodyRewriter(SemanticModel model, IMethodSymbol method, ISet<IParameterSymbol> droppedTokens, IDictionary<IParameterSymbol, string> changedDelegates)
        {
            this.model = model;
            this.method = method;
            this.droppedTokens = droppedTokens;
            this.changedDelegates = changedDelegates;
            // Task has arity 0 and gives true; Task<int> has arity 1 and gives false, so returned
            // values are kept.
            returnsVoid = method.ReturnType is INamedTypeSymbol { Arity: 0 };
        }

        /// <summary>Warnings found while rewriting.</summary>
        public List<Diagnostic> Diagnostics { get; } = new List<Diagnostic>();

        /// <summary>Rewrites a block body.</summary>
        public BlockSyntax RewriteBlock(BlockSyntax body) => (BlockSyntax)Visit(body)!;

        /// <summary>
        /// Rewrites an expression body; returns a block instead when a void twin has nothing
        /// left to do (<c>=> Task.CompletedTask</c>).
        /// </summary>
        public CSharpSyntaxNode RewriteArrow(ArrowExpressionClauseSyntax arrow)
        {
            // Awaits in an async or throw arrow are rewritten in place; a non-async arrow yields a
            // task, whose synchronous value SyncValue works out.
            var value = method.IsAsync || arrow.Expression is ThrowExpressionSyntax
                ? (ExpressionSyntax)Visit(arrow.Expression)!
                : SyncValue(arrow.Expression);
            // Null comes only from Task.CompletedTask, so a void twin of '=> Task.CompletedTask'
            // gets an empty block.
            if (value == null)
            {
                return SyntaxFactory.Block();
            }
            return arrow.WithExpression(value.WithTriviaFrom(arrow.Expression));
        }

        public override SyntaxNode? VisitIdentifierName(IdentifierNameSyntax node)
        {
            // The model only knows the original tree, so the symbol is looked up on the incoming
            // node before anything is replaced.
            if (model.GetSymbolInfo(node).Symbol is IParameterSymbol parameter)
            {
                if (droppedTokens.Contains(parameter))
                {
                    // The token parameter is gone from the twin, so each use becomes a fully
                    // qualified default token that binds whatever the usings are.
                    return SyntaxFactory.ParseExpression("default(global::System.Threading.CancellationToken)").WithTriviaFrom(node);
                }
                if (changedDelegates.TryGetValue(parameter, out var newName))
                {
                    return node.WithIdentifier(SyntaxFactory.Identifier(node.Identifier.LeadingTrivia, newName, node.Identifier.TrailingTrivia));
                }
            }
            return base.VisitIdentifierName(node);
        }

        public override SyntaxNode? VisitAwaitExpression(AwaitExpressionSyntax node)
        {
            if (keepAwaits > 0)
            {
                return base.VisitAwaitExpression(node);
            }
            // 'default' is the fallback when the awaited expression has no value; Parenthesize
            // keeps a non-primary replacement such as 'a + b' grouped as the one operand the await
            // was.
            var value = SyncValue(node.Expression) ?? SyntaxFactory.ParseExpression("default");
            return Parenthesize(value).WithLeadingTrivia(node.GetLeadingTrivia()).WithTrailingTrivia(node.GetTrailingTrivia());
        }

        public override SyntaxNode? VisitExpressionStatement(ExpressionStatementSyntax node)
        {
            // 'await Task.CompletedTask;' and 'await Task.Yield();' leave nothing to do.
            if (keepAwaits == 0 && node.Expression is AwaitExpressionSyntax awaitExpression)
            {
                var awaited = StripConfigureAwait(awaitExpression.Expression);
                // Yield is matched on the first candidate method only.
                if (IsCompletedTask(awaited) || (awaited is InvocationExpressionSyntax yield && AsyncSymbols.IsTaskMember(GetMethods(yield).FirstOrDefault(), "Yield")))
                {
                    // Returning null removes the statement, which works only inside a statement
                    // list; a brace-less if or loop body needs a statement, so an empty one takes
                    // its place.
                    return node.Parent is BlockSyntax or SwitchSectionSyntax ? null : SyntaxFactory.EmptyStatement().WithTriviaFrom(node);
                }
            }
            return base.VisitExpressionStatement(node);
        }

        public override SyntaxNode? VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            // (await x.FooAsync()).Bar -> x.Foo().Bar
            var visited = (ParenthesizedExpressionSyntax)base.VisitParenthesizedExpression(node)!;
            // The parentheses go only when the rewritten inside is a call, member access or name,
            // which can be followed by '.Bar' without them.
            return keepAwaits == 0 && node.Expression is AwaitExpressionSyntax && visited.Expression is InvocationExpressionSyntax or MemberAccessExpressionSyntax or IdentifierNameSyntax
                ? visited.Expression.WithTriviaFrom(visited)
                : visited;
        }

        public override SyntaxNode? VisitReturnStatement(ReturnStatementSyntax node)
        {
            // Returns of lambdas and local functions, and returns of async methods, need no help:
            // their awaits are rewritten like any other. A non-async method returns a task, which
            // becomes the value (or, in a void twin, a call followed by 'return;').
            if (nesting > 0 || node.Expression == null || method.IsAsync)
            {
                return base.VisitReturnStatement(node);
            }
            var value = SyncValue(node.Expression);
            if (!returnsVoid)
            {
                // For example 'return Task.FromResult(count);' turns into 'return count;', since
                // SyncValue gets the Converted 'count' from VisitInvocationExpression.
                return node.WithExpression(value?.WithTriviaFrom(node.Expression));
            }
            var bare = SyntaxFactory.ReturnStatement().WithTriviaFrom(node);
            if (value == null)
            {
                return bare;
            }
            // For example 'return inner.WriteAsync(buf, ct);' in a void twin turns into
            // 'inner.Write(buf); return;', the call taking the return's leading trivia.
            var call = SyntaxFactory.ExpressionStatement(value.WithoutTrivia()).WithLeadingTrivia(node.GetLeadingTrivia());
            return SyntaxFactory.Block(call, bare.WithLeadingTrivia(SyntaxFactory.Space)).WithAdditionalAnnotations(Splice);
        }

        public override SyntaxNode? VisitBlock(BlockSyntax node)
        {
            // The base visit runs first, so the Splice blocks made for child returns exist before
            // Flatten lifts them.
            var block = (BlockSyntax)base.VisitBlock(node)!;
            return block.WithStatements(Flatten(block.Statements));
        }

        public override SyntaxNode? VisitSwitchSection(SwitchSectionSyntax node)
        {
            var section = (SwitchSectionSyntax)base.VisitSwitchSection(node)!;
            return section.WithStatements(Flatten(section.Statements));
        }

        /// <summary>
        /// All three anonymous function forms go through VisitFunction, which wraps the base visit
        /// with the counter updates.
        /// </summary>
        public override SyntaxNode? VisitParenthesizedLambdaExpression(ParenthesizedLambdaExpressionSyntax node) => VisitFunction(node, base.VisitParenthesizedLambdaExpression);

        public override SyntaxNode? VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node) => VisitFunction(node, base.VisitSimpleLambdaExpression);

        public override SyntaxNode? VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node) => VisitFunction(node, base.VisitAnonymousMethodExpression);

        public override SyntaxNode? VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
        {
            // Returns inside a local function belong to it, so raising nesting keeps
            // VisitReturnStatement from treating them as the method's own.
            nesting++;
            try
            {
                return base.VisitLocalFunctionStatement(node);
            }
            finally
            {
                nesting--;
            }
        }

        public override SyntaxNode? VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Symbols come from the original node; with zero or several candidates target is null,
            // so Delay, FromResult and delegate calls are not matched.
            var targets = GetMethods(node);
            var target = targets.Length == 1 ? targets[0] : null;
            var visited = (InvocationExpressionSyntax)base.VisitInvocationExpression(node)!;
            if (keepAwaits > 0)
            {
                return visited;
            }
            // Only the first, already rewritten argument is kept: 'Task.Delay(100, ct)' turns into
            // 'Thread.Sleep(100)'.
            if (AsyncSymbols.IsTaskMember(target, "Delay") && visited.ArgumentList.Arguments.Count > 0)
            {
                var sleep = SyntaxFactory.InvocationExpression(
                    SyntaxFactory.ParseExpression("global::System.Threading.Thread.Sleep"),
                    SyntaxFactory.ArgumentList(SyntaxFactory.SingletonSeparatedList(visited.ArgumentList.Arguments[0])));
                return sleep.WithTriviaFrom(visited).WithAdditionalAnnotations(Converted);
            }
            if (AsyncSymbols.IsTaskMember(target, "FromResult") && visited.ArgumentList.Arguments.Count == 1)
            {
                return Parenthesize(visited.ArgumentList.Arguments[0].Expression).WithTriviaFrom(visited).WithAdditionalAnnotations(Converted);
            }
            // The parameter name was already changed by VisitIdentifierName and its new delegate
            // type returns the value itself, so the mark only stops SyncValue from waiting on the
            // call.
            if (target?.MethodKind == MethodKind.DelegateInvoke
                && model.GetSymbolInfo(node.Expression).Symbol is IParameterSymbol invoked
                && changedDelegates.ContainsKey(invoked))
            {
                return visited.WithAdditionalAnnotations(Converted);
            }
            if (!WillBeSync(node, targets))
            {
                return visited;
            }

            // x.FooAsync(a, ct) -> x.Foo(a). When the last argument goes, the one before it takes
            // over the line break that followed its comma.
            var arguments = node.ArgumentList.Arguments;
            // Token tests use the original arguments, which the model knows; the kept arguments
            // and commas come from the visited list, whose indexes match because the base visit
            // keeps the count. Each kept argument after the first takes the comma just before it.
            var kept = new List<ArgumentSyntax>();
            var separators = new List<SyntaxToken>();
            int lastKept = -1;
            for (int i = 0; i < arguments.Count; i++)
            {
                if (IsTokenArgument(arguments[i], targets))
                {
                    continue;
                }
                if (kept.Count > 0)
                {
                    separators.Add(visited.ArgumentList.Arguments.GetSeparator(i - 1));
                }
                kept.Add(visited.ArgumentList.Arguments[i]);
                lastKept = i;
            }
            // For 'FooAsync(a,\n ct)' the count is 2 and lastKept is 0, so comma 0's line break
            // moves to 'a'.
            if (lastKept >= 0 && lastKept < arguments.Count - 1)
            {
                var comma = visited.ArgumentList.Arguments.GetSeparator(lastKept);
                if (comma.TrailingTrivia.Any(SyntaxKind.EndOfLineTrivia))
                {
                    kept[kept.Count - 1] = kept[kept.Count - 1].WithTrailingTrivia(comma.TrailingTrivia);
                }
            }
            // When nothing binds, the name is read from the syntax, or "" for shapes with no
            // simple name; Rename swaps only the final name, so receivers and '?.' bindings stay.
            string name = targets.Length > 0 ? targets[0].Name : InvokedName(node.Expression) ?? "";
            return visited
                .WithExpression(Rename(visited.Expression, AsyncSymbols.SyncName(name)))
                .WithArgumentList(visited.ArgumentList.WithArguments(SyntaxFactory.SeparatedList(kept, separators)))
                .WithAdditionalAnnotations(Converted);
        }

        /// <summary>
        /// True when the call becomes a call of a sync twin: every candidate method returns a task
        /// and has a twin. When nothing binds (a type is missing) a call of a ...Async name is
        /// assumed to have one.
        /// </summary>
        private bool WillBeSync(InvocationExpressionSyntax invocation, ImmutableArray<IMethodSymbol> targets) =>
            targets.IsEmpty
                ? InvokedName(invocation.Expression)?.EndsWith("Async") == true
                : targets.All(t => AsyncSymbols.IsAwaitable(t.ReturnType) && AsyncSymbols.HasSyncTwin(t));

        /// <summary>
        /// The synchronous value of an awaited or returned task expression, or null when there is
        /// none (<c>Task.CompletedTask</c>). An awaitable without a synchronous form is waited on,
        /// with a warning.
        /// </summary>
        private ExpressionSyntax? SyncValue(ExpressionSyntax expression)
        {
            // ConfigureAwait and parentheses are peeled from the original, so that the
            // completed-task test and the type query both see the task expression itself.
            var original = StripConfigureAwait(expression);
            if (IsCompletedTask(original))
            {
                return null;
            }
            var visited = (ExpressionSyntax)Visit(original)!;
            // A Converted result is already a synchronous value, and a non-awaitable type needs no
            // wait.
            if (visited.HasAnnotation(Converted) || !AsyncSymbols.IsAwaitable(model.GetTypeInfo(original).Type))
            {
                return visited;
            }
            Diagnostics.Add(Diagnostic.Create(BlockingWait, original.GetLocation(), method.Name, original.ToString()));
            // For example 'a ?? b' turns into '(a ?? b).GetAwaiter().GetResult()', built as text
            // and parsed again.
            return SyntaxFactory.ParseExpression(Parenthesize(visited.WithoutTrivia()).ToFullString() + ".GetAwaiter().GetResult()")
                .WithTriviaFrom(visited);
        }

        private SyntaxNode? VisitFunction<T>(T node, System.Func<T, SyntaxNode?> visitBase) where T : AnonymousFunctionExpressionSyntax
        {
            // Only an async lambda handed to a call that becomes synchronous turns synchronous
            // itself. Any other (e.g. one passed to Task.Run) stays async and keeps its awaits.
            var asyncKeyword = node.Modifiers.FirstOrDefault(m => m.IsKind(SyntaxKind.AsyncKeyword));
            // FirstOrDefault gives a token of kind None when there is no async modifier, so
            // isAsync is false then.
            bool isAsync = asyncKeyword.IsKind(SyntaxKind.AsyncKeyword);
            // Only a lambda written directly as an argument of a call that WillBeSync accepts
            // counts; one stored in a variable stays async.
            bool becomesSync = isAsync
                && node.Parent is ArgumentSyntax { Parent: ArgumentListSyntax { Parent: InvocationExpressionSyntax invocation } }
                && WillBeSync(invocation, GetMethods(invocation));
            bool staysAsync = isAsync && !becomesSync;

            nesting++;
            // Every function raises nesting, but only one that stays async raises keepAwaits; the
            // finally block lowers both even if visiting throws.
            keepAwaits += staysAsync ? 1 : 0;
            SyntaxNode? visited;
            try
            {
                visited = visitBase(node);
            }
            finally
            {
                nesting--;
                keepAwaits -= staysAsync ? 1 : 0;
            }
            if (!becomesSync || visited is not AnonymousFunctionExpressionSyntax function)
            {
                return visited;
            }
            // The modifier is looked up again on the rewritten node, since its tokens are not the
            // original's. When async is the first token it holds the lambda's leading trivia,
            // which is moved onto the function so the spacing before it stays.
            var keyword = function.Modifiers.First(m => m.IsKind(SyntaxKind.AsyncKeyword));
            bool first = function.GetFirstToken() == keyword;
            function = function.WithModifiers(function.Modifiers.Remove(keyword));
            return first ? function.WithLeadingTrivia(keyword.LeadingTrivia) : function;
        }

        /// <summary>The bound method, or the candidates when overload resolution failed.</summary>
        private ImmutableArray<IMethodSymbol> GetMethods(InvocationExpressionSyntax invocation)
        {
            // After failed overload resolution there may be several candidates; symbols that are
            // not methods are dropped.
            var info = model.GetSymbolInfo(invocation);
            var symbols = info.Symbol != null ? ImmutableArray.Create(info.Symbol) : info.CandidateSymbols;
            return symbols.OfType<IMethodSymbol>().ToImmutableArray();
        }

        private bool IsTokenArgument(ArgumentSyntax argument, ImmutableArray<IMethodSymbol> targets)
        {
            // A named argument is judged by the first candidate's parameter of that name, and
            // counts as no token when no parameter has that name.
            if (argument.NameColon != null && targets.Length > 0)
            {
                var parameter = targets[0].Parameters.FirstOrDefault(p => p.Name == argument.NameColon.Name.Identifier.ValueText);
                return parameter != null && AsyncSymbols.IsCancellationToken(parameter.Type);
            }
            var type = model.GetTypeInfo(argument.Expression);
            // Checking both ConvertedType and Type counts a plain token as well as an argument
            // converted to a token, such as 'default'.
            return AsyncSymbols.IsCancellationToken(type.ConvertedType) || AsyncSymbols.IsCancellationToken(type.Type);
        }

        private static string? InvokedName(ExpressionSyntax expression) => expression switch
        {
            SimpleNameSyntax simple => simple.Identifier.ValueText,
            MemberAccessExpressionSyntax access => access.Name.Identifier.ValueText,
            MemberBindingExpressionSyntax binding => binding.Name.Identifier.ValueText,
            _ => null,
        };

        private bool IsCompletedTask(ExpressionSyntax expression) =>
            expression is MemberAccessExpressionSyntax { Name.Identifier.ValueText: "CompletedTask" }
            && AsyncSymbols.IsTaskMember(model.GetSymbolInfo(expression).Symbol, "CompletedTask");

        private static ExpressionSyntax StripConfigureAwait(ExpressionSyntax expression)
        {
            // Chained calls such as 't.ConfigureAwait(false).ConfigureAwait(true)' peel back to
            // 't'.
            while (expression is InvocationExpressionSyntax { Expression: MemberAccessExpressionSyntax { Name.Identifier.ValueText: "ConfigureAwait" } access })
            {
                expression = access.Expression;
            }
            while (expression is ParenthesizedExpressionSyntax parenthesized)
            {
                expression = parenthesized.Expression;
            }
            return expression;
        }

        private static ExpressionSyntax Rename(ExpressionSyntax expression, string name)
        {
            switch (expression)
            {
                case SimpleNameSyntax simple:
                    // WithIdentifier keeps a generic name's type arguments, so 'x.GetAsync<int>'
                    // turns into 'x.Get<int>'.
                    return simple.WithIdentifier(SyntaxFactory.Identifier(simple.Identifier.LeadingTrivia, name, simple.Identifier.TrailingTrivia));
                case MemberAccessExpressionSyntax access:
                    // Rename on a simple name returns a simple name, so the cast holds.
                    return access.WithName((SimpleNameSyntax)Rename(access.Name, name));
                case MemberBindingExpressionSyntax binding:
                    return binding.WithName((SimpleNameSyntax)Rename(binding.Name, name));
                default:
                    return expression;
            }
        }

        /// <summary>
        /// The listed forms bind tightly enough to stand as an operand or be followed by a member
        /// access and come back unchanged; others such as 'a + b', casts or lambdas get
        /// parentheses, with the trivia moved outside them.
        /// </summary>
        private static ExpressionSyntax Parenthesize(ExpressionSyntax expression) =>
            expression is IdentifierNameSyntax or GenericNameSyntax or MemberAccessExpressionSyntax or InvocationExpressionSyntax
                or ElementAccessExpressionSyntax or LiteralExpressionSyntax or ParenthesizedExpressionSyntax or ObjectCreationExpressionSyntax
                or DefaultExpressionSyntax or ThisExpressionSyntax or TypeOfExpressionSyntax or ConditionalAccessExpressionSyntax
                or PostfixUnaryExpressionSyntax or ArrayCreationExpressionSyntax or InterpolatedStringExpressionSyntax
                ? expression
                : SyntaxFactory.ParenthesizedExpression(expression.WithoutTrivia()).WithTriviaFrom(expression);

        /// <summary>
        /// Only Splice blocks are lifted, one level deep; ordinary nested blocks stay as they are.
        /// </summary>
        private static SyntaxList<StatementSyntax> Flatten(SyntaxList<StatementSyntax> statements) =>
            SyntaxFactory.List(statements.SelectMany(s => s is BlockSyntax block && block.HasAnnotation(Splice) ? block.Statements : (IEnumerable<StatementSyntax>)new[] { s }));
    }
}
