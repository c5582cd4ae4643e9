/*
 * Builds call records from Castle invocations for the recording interceptor, and exposes the
 * argument-index mapping that replay and validation use again. Every argument list it produces
 * leaves out CancellationToken parameters, and the same mapping puts recorded positions back onto
 * a live invocation.
 */
using Castle.DynamicProxy;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Cybevel.Core.Proxy
{
    internal class CallRecordFactory
    {
        /// <summary>
        /// Out values are read from the invocation when this runs, so calling it after the target
        /// has run captures what the method wrote.
        /// </summary>
        public CallRecord CreateCallRecord(IInvocation invocation, string id, object returnValue)
        {
            return new CallRecord(
                id,
                invocation.Method.Name,
                GetArguments(invocation),
                GetArgumentValues(invocation),
                returnValue
            );
        }

        public CallRecord CreateExceptionCallRecord(IInvocation invocation, string id, System.Exception exception)
        {
            return new CallRecord(
                id,
                invocation.Method.Name,
                GetArguments(invocation),
                exception);
        }

        public CallArgumentsRecord CreateCallArgumentsRecord(IInvocation invocation, string id)
        {
            return new CallArgumentsRecord(
                id,
                invocation.Method.Name,
                GetArguments(invocation)
            );
        }

        /// <summary>
        /// The index in invocation.Arguments of each recorded argument, which leaves out the
        /// CancellationToken parameters as GetArguments does.
        /// </summary>
        internal static int[] GetRecordedArgumentIndexes(IInvocation invocation)
        {
            var indexes = new List<int>();

            ParameterInfo[] parameters = invocation.Method.GetParameters();

            // Example: for (string a, CancellationToken ct, out int b) the result is [0, 2].
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType != typeof(CancellationToken))
                {
                    indexes.Add(i);
                }
            }

            return indexes.ToArray();
        }

        private object[] GetArguments(IInvocation invocation)
        {
            return GetRecordedArgumentIndexes(invocation).Select(i => invocation.Arguments[i]).ToArray();
        }

        private object[] GetArgumentValues(IInvocation invocation)
        {
            ParameterInfo[] parameters = invocation.Method.GetParameters();

            // Only out parameters get a value, and every other position is null, which replay
            // reads as nothing to write back. The array is aligned with Arguments, with one entry
            // per recorded argument.
            return GetRecordedArgumentIndexes(invocation)
                .Select(i => parameters[i].IsOut ? invocation.GetArgumentValue(i) : null)
                .ToArray();
        }
    }
}
