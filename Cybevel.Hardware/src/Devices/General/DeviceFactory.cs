using System.Net;


using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Factories;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Public entry point that builds network instruments. The catalog provider is created once per
/// factory and shared by each connection and device it creates.
/// </summary>
public class DeviceFactory
{
    private readonly ICatalogProvider catalogProvider;

    /// <summary>
    /// Constructor for Device Factory. A factory to create new instances of devices for user.
    /// </summary>
    public DeviceFactory()
    {
        CatalogProviderFactory catalogProviderFactory = new CatalogProviderFactory();
        catalogProvider = catalogProviderFactory.CreateCatalogProvider();
    }

    /// <summary>
    /// Constructor for Device Factory. A factory to create new instances of devices for user.
    /// </summary>
    public DeviceFactory(ICultureService cultureService)
    {
        CatalogProviderFactory catalogProviderFactory = new CatalogProviderFactory();
        catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
    }

    /// <summary>
    /// Creates a new RLM instance. Port is configured to 5025 and terminated with the Line Feed character.
    /// </summary>
    /// <param name="ipAddress">IP Address of the RLM.</param>
    /// <param name="serialNumber">Serial number of the RLM.</param>
    /// <returns>New RLM instance.</returns>
    public RLM CreateRLM(IPAddress ipAddress, string serialNumber)
    {
        // The RLM is created with a new connection but is not connected or initialized here. The
        // trailing null is passed as the device's final constructor argument.
        return new RLM(new IPConnection(ipAddress, 5025, '\n', catalogProvider), serialNumber, catalogProvider, null);
    }

    /// <summary>
    /// Creates a new PTM instance. Port is configured to 5025 and terminated with the Line Feed character.
    /// </summary>
    /// <param name="ipAddress">IP Address of the PTM.</param>
    /// <param name="serialNumber">Serial number of the PTM.</param>
    /// <returns>New PTM instance.</returns>
    public PTM CreatePTM(IPAddress ipAddress, string serialNumber)
    {
        // Uses the same connection settings as CreateRLM: TCP port 5025 with line-feed
        // termination.
        return new PTM(new IPConnection(ipAddress, 5025, '\n', catalogProvider), serialNumber, catalogProvider, null);
    }
}
