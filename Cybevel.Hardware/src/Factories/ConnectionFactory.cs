/*
 * Creates USB and IP connections that share one catalog provider and are each given a newline
 * character argument.
 */
using System.Net;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;

namespace Cybevel.Hardware.Factories
{
    internal class ConnectionFactory
    {
        private readonly ICatalogProvider catalogProvider;

        public ConnectionFactory(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the USB connection it returns.
        /// </summary>
        public virtual USBConnection CreateUSBConnection(string usbResourceName)
        {
            return new USBConnection(usbResourceName, '\n', catalogProvider);
        }

        public IPConnection CreateIPConnection(IPAddress ipAddress)
        {
            // The value 5025 is fixed here, so every IP connection gets it and only the address
            // varies.
            return new IPConnection(ipAddress, 5025, '\n', catalogProvider);
        }
    }
}
