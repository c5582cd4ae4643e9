using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Hardware.Generators
{
    /// <summary>
    /// Symbol tests shared by the generator and the body rewriter: tasks, cancellation tokens, and
    /// whether an async method has (or is going to get) a synchronous twin.
    /// </summary>
    internal static class AsyncSymbols
    {
        /// <summary>True for System.Threading.CancellationToken.</summary>
        public static bool IsCancellationToken(ITypeSymbol? type) =>
            type is INamedTypeSymbol { Name: "CancellationToken", Arity: 0 } named
            && named.ContainingNamespace.ToDisplayString() == "System.Threading";

        /// <summary>True for System.Threading.Tasks.Task and Task&lt;T&gt;.</summary>
        public static bool IsTask(ITypeSymbol? type) => IsTasksType(type, "Task");

        /// <summary>True for Task, Task&lt;T&gt;, ValueTask and ValueTask&lt;T&gt;.</summary>
        public static bool IsAwaitable(ITypeSymbol? type) => IsTasksType(type, "Task") || IsTasksType(type, "ValueTask");

        /// <summary>True when <paramref name="method"/> is the static Task method <paramref name="name"/>.</summary>
        public static bool IsTaskMember(ISymbol? symbol, string name) =>
            symbol != null && symbol.Name == name && symbol.IsStatic && IsTasksType(symbol.ContainingType, "Task");

        /// <summary>The method name without its Async suffix.</summary>
        public static string SyncName(string name) => name.EndsWith("Async") ? name.Substring(0, name.Length - 5) : name;

        /// <summary>Number of parameters that are not cancellation tokens.</summary>
        public static int NonTokenParameterCount(IMethodSymbol method) =>
            method.Parameters.Count(p => !IsCancellationToken(p.Type));

        /// <summary>True when the symbol carries the attribute with this full metadata name.</summary>
        public static bool HasAttribute(ISymbol symbol, string fullName) =>
            symbol.GetAttributes().Any(a => a.AttributeClass?.ToDisplayString() == fullName);

        /// <summary>
        /// True when the method is marked [GenerateSyncMethod] without the Async option, i.e. the
        /// generator writes its twin when its type is marked [GenerateSyncMethods].
        /// </summary>
        public static bool RequestsSyncTwin(IMethodSymbol method)
        {
            var attribute = method.GetAttributes().FirstOrDefault(a => a.AttributeClass?.ToDisplayString() == AttributeSource.GenerateSyncMethodName);
            if (attribute == null)
            {
                return false;
            }
            return !attribute.ConstructorArguments
                .SelectMany(arg => arg.Kind == TypedConstantKind.Array ? arg.Values : ImmutableSingle(arg))
                .Any(value => value.Value is int option && option == AttributeSource.AsyncOnly);
        }

        /// <summary>
        /// True when a Task-returning ...Async method of this type gets a generated twin:
        /// interfaces marked [GenerateSyncMethods] get one for every such method, classes for the
        /// methods marked [GenerateSyncMethod].
        /// </summary>
        public static bool IsGeneratedFor(INamedTypeSymbol type, IMethodSymbol method) =>
            method.Name.EndsWith("Async")
            && IsTask(method.ReturnType)
            && HasAttribute(type, AttributeSource.GenerateSyncMethodsName)
            && (type.TypeKind == TypeKind.Interface || RequestsSyncTwin(method));

        /// <summary>
        /// True when the awaitable method <paramref name="method"/> has a synchronous twin, hand
        /// written or generated, on its type, a base type or an interface: a method named without
        /// Async that has as many parameters, not counting cancellation tokens. Works for BCL types
        /// too (SemaphoreSlim.WaitAsync → Wait, Stream.ReadAsync → Read).
        /// </summary>
        public static bool HasSyncTwin(IMethodSymbol method)
        {
            method = (method.ReducedFrom ?? method).OriginalDefinition;
            if (!method.Name.EndsWith("Async") || method.ContainingType == null)
            {
                return false;
            }
            string syncName = SyncName(method.Name);
            int count = NonTokenParameterCount(method);
            return SelfBasesAndInterfaces(method.ContainingType).Any(type =>
                type.GetMembers(syncName).OfType<IMethodSymbol>().Any(m => m.Arity == method.Arity && NonTokenParameterCount(m) == count)
                || type.GetMembers(method.Name).OfType<IMethodSymbol>().Any(m => m.Arity == method.Arity && NonTokenParameterCount(m) == count && IsGeneratedFor(type, m)));
        }

        private static IEnumerable<INamedTypeSymbol> SelfBasesAndInterfaces(INamedTypeSymbol type)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                yield return current;
            }
            foreach (var item in type.AllInterfaces)
            {
                yield return item;
            }
        }

        private static bool IsTasksType(ITypeSymbol? type, string name) =>
            type is INamedTypeSymbol { Arity: 0 or 1 } named
            && named.Name == name
            && named.ContainingNamespace.ToDisplayString() == "System.Threading.Tasks";

        private static IEnumerable<TypedConstant> ImmutableSingle(TypedConstant value)
        {
            yield return value;
        }
    }
}
