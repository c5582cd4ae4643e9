/*
 * Temporarily swaps a connection's timeout for an initialization value and later puts back the
 * value saved at the swap.
 */
using Cybevel.Hardware.Connections;

namespace Cybevel.Hardware.Devices.General
{
    internal class InitializationTimeoutConfigurer
    {
        private readonly IConnection connection;
        private int storedTimeout;

        public InitializationTimeoutConfigurer(IConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Each call overwrites the saved value, so call it once before RestoreTimeout; a second
        /// call would save the initialization timeout itself.
        /// </summary>
        public void ConfigureInitiailizationTimeout(int timeout = (int)ETimeout.Initialization_2_5s)
        {
            storedTimeout = connection.Timeout;
            connection.Timeout = timeout;
        }

        public void RestoreTimeout()
        {
            connection.Timeout = storedTimeout;
        }
    }
}
