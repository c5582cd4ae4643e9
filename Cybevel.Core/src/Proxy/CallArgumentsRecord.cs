/*
 * Holds the interceptor id, the method name and the argument values of one expected call, which
 * ArgumentValidationInterceptor checks against the live call.
 */
namespace Cybevel.Core.Proxy
{
    public class CallArgumentsRecord
    {
        public CallArgumentsRecord(string id, string methodName, object[] arguments)
        {
            Id = id;
            MethodName = methodName;
            Arguments = arguments;
        }

        public string Id { get; private set; }
        public string MethodName { get; private set; }
        public object[] Arguments { get; private set; }
    }
}
