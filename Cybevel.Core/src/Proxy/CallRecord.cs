/*
 * Serializable snapshot of one intercepted call: the caller id, the method name, the arguments and
 * the out-parameter values, plus either a return value or the type name and message of a thrown
 * exception.
 */
using System;
using System.Text.Json.Serialization;

namespace Cybevel.Core.Proxy
{
    public class CallRecord
    {
        public CallRecord(string id, string methodName, object[] arguments, object[] argumentValues, object returnValue)
        {
            Id = id;
            MethodName = methodName;
            Arguments = arguments;
            ArgumentValues = argumentValues;
            ReturnValue = returnValue;
            ExceptionType = null;
            ExceptionMessage = null;
        }

        /// <summary>
        /// The exception form stores no return value or out values. With a null exception, the type
        /// and message stay null as well.
        /// </summary>
        public CallRecord(string id, string methodName, object[] arguments, Exception exception)
        {
            Id = id;
            MethodName = methodName;
            Arguments = arguments;
            ArgumentValues = null;
            ReturnValue = null;

            if (exception != null)
            {
                ExceptionType = exception.GetType().FullName;
                ExceptionMessage = exception.Message;
            }
        }

        /// <summary>
        /// Marked obsolete as an error so that code cannot call it, while System.Text.Json can
        /// still use it through reflection to create instances before filling the properties.
        /// </summary>
        [Obsolete("For deserialization only", true)]
        public CallRecord()
        {
        }

        /// <summary>
        /// JsonInclude lets System.Text.Json write through the private setters when deserializing.
        /// </summary>
        [JsonInclude]
        public string Id { get; private set; }

        [JsonInclude]
        public string MethodName { get; private set; }

        [JsonInclude]
        public object[] Arguments { get; private set; }

        [JsonInclude]
        public object[] ArgumentValues { get; private set; }

        [JsonInclude]
        public object ReturnValue { get; private set; }

        [JsonInclude]
        public string ExceptionType { get; private set; }

        [JsonInclude]
        public string ExceptionMessage { get; private set; }
    }
}
