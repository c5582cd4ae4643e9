/*
 * Checks during replay that calls reach a proxied interface with the same arguments they were
 * recorded with, and keeps the calls from running. Each targeted call takes the next
 * CallArgumentsRecord from a shared trace, so the trace must hold the records in the exact order
 * in which the calls arrive. The record's id must equal this interceptor's id and its method name
 * must equal the called method's. Arguments are compared by their JSON text, leaving out
 * CancellationToken parameters, and the call then returns a completed task or null without
 * reaching the target.
 */
using Castle.DynamicProxy;
using Cybevel.Core.Converters;
using Cybevel.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cybevel.Core.Proxy
{
    public class ArgumentValidationInterceptor : ITargetedInterceptor
    {
        public ArgumentValidationInterceptor(
            string id,
            CallTrace<CallArgumentsRecord> argumentsTrace,
            List<string> targetCalls = null)
        {
            this.id = id;
            // The list is copied, so later changes made by the caller do not alter targeting. A
            // null list means every call is targeted.
            TargetCalls = targetCalls != null ? targetCalls.ToList() : null;

            this.argumentsTrace = argumentsTrace;

            // One options instance with the double converter serves both sides of each comparison,
            // so recorded and actual values are serialized the same way.
            jsonSerializerOptions = new JsonSerializerOptions
            {
                Converters =
                {
                    new JSONDoubleConverter(),
                },
            };
        }

        public IReadOnlyList<string> TargetCalls { get; private set; }

        public void InterceptAsynchronous(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            // The record is consumed before any check, so a call that fails validation still
            // removes it from the trace. An empty trace makes Dequeue throw.
            var callArgumentsRecord = argumentsTrace.Dequeue();

            ThrowExceptionIfRecordDoesNotMatchInvocation(invocation, callArgumentsRecord);
            ThrowExceptionIfArgumentsDoNotMatch(invocation, callArgumentsRecord);

            // Proceed is never called, so the target does not run and the caller gets an already
            // completed task.
            invocation.ReturnValue = Task.CompletedTask;
        }

        public void InterceptAsynchronous<TResult>(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            // A targeted call that returns Task<TResult> always throws here; only untargeted ones
            // proceed.
            throw new NotSupportedException("Asynchronous methods with return values are not supported for argument validation with the argument validation interceptor.");
        }

        public void InterceptSynchronous(IInvocation invocation)
        {
            if (this.DoesNotTarget(invocation))
            {
                invocation.Proceed();
                return;
            }

            var callArgumentsRecord = argumentsTrace.Dequeue();

            ThrowExceptionIfRecordDoesNotMatchInvocation(invocation, callArgumentsRecord);
            ThrowExceptionIfArgumentsDoNotMatch(invocation, callArgumentsRecord);

            // A synchronous targeted call returns null without invoking the target.
            invocation.ReturnValue = null;
        }

        private void ThrowExceptionIfRecordDoesNotMatchInvocation(IInvocation invocation, CallArgumentsRecord callArgumentsRecord)
        {
            // Catches a trace consumed out of step, for example when interceptors with different
            // ids share one trace and their calls arrive in another order than the one recorded.
            if (callArgumentsRecord.Id != id
                || callArgumentsRecord.MethodName != invocation.Method.Name)
            {
                throw new InvalidOperationException("The call arguments record does not match the current invocation.");
            }
        }

        private void ThrowExceptionIfArgumentsDoNotMatch(IInvocation invocation, CallArgumentsRecord callArgumentsRecord)
        {
            // Recorded arguments skip CancellationToken parameters, so position i in the record
            // maps to argumentIndexes[i] in the invocation. For a method (double x,
            // CancellationToken ct, string s) the indexes are [0, 2], so a recorded [1.5, "a"] is
            // compared with arguments 0 and 2.
            int[] argumentIndexes = CallRecordFactory.GetRecordedArgumentIndexes(invocation);
            for (int i = 0; i < callArgumentsRecord.Arguments.Length; i++)
            {
                var recordedArgument = JsonSerializer.Serialize(callArgumentsRecord.Arguments[i], jsonSerializerOptions);
                var actualArgument = JsonSerializer.Serialize(invocation.Arguments[argumentIndexes[i]], jsonSerializerOptions);

                // Comparison is by serialized text, so distinct objects with the same serialized
                // content match, and reference identity plays no part.
                if (recordedArgument != actualArgument)
                {
                    // The exception carries the two original values rather than their JSON text.
                    throw new ArgumentMismatchException(
                        message: $"The argument at index {i} for method {invocation.Method.Name} does not match the recorded argument.",
                        methodName: invocation.Method.Name,
                        recordedArgument: callArgumentsRecord.Arguments[i],
                        actualArgument: invocation.Arguments[argumentIndexes[i]]);
                }
            }
        }

        private readonly string id;
        private readonly CallTrace<CallArgumentsRecord> argumentsTrace;
        private readonly JsonSerializerOptions jsonSerializerOptions;
    }
}
