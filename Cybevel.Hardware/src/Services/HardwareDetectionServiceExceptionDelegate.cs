using Cybevel.Core.Localization;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Services;

/// <summary>
/// Holds the VISA check that detection services share. It reads the parent service's
/// CanDetectUSBDevices and throws a localized VisaNotFoundException when USB devices are requested
/// but cannot be detected.
/// </summary>
internal class HardwareDetectionServiceExceptionDelegate
{
    private readonly IHardwareDetectionService parentService;
    private readonly ICatalogProvider catalogProvider;

    public HardwareDetectionServiceExceptionDelegate(
        IHardwareDetectionService parentService,
        ICatalogProvider catalogProvider)
    {
        this.parentService = parentService;
        this.catalogProvider = catalogProvider;
    }

    public void ThrowExceptionIfUSBDetectionAndVisaNotFound(EConnectionTypesToDetect connectionTypesToDetect)
    {
        // An IP-only request skips the check, so IP detection still works without VISA; for
        // example, All with CanDetectUSBDevices false throws.
        if (!parentService.CanDetectUSBDevices && (connectionTypesToDetect == EConnectionTypesToDetect.All ||
                                                    connectionTypesToDetect == EConnectionTypesToDetect.USB))
        {
            throw new VisaNotFoundException(catalogProvider.CurrentCatalog.GetString("Could not find VISA implementation. VISA is required to detect USB devices."));
        }
    }
}
