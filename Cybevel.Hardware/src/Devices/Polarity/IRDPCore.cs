/*
 * Defines what an RD-P core exposes. RefreshCore fills a channel count and a wavelength. There is
 * camera setup on an imaging control. Image collection runs as initialize, then one prepare per
 * output, then cleanup.
 */
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.Polarity;
using System.Threading;
using System.Threading.Tasks;
using TIS.Imaging;

namespace Cybevel.Hardware.Devices.Polarity
{
  [GenerateSyncMethods]
  internal partial interface IRDPCore
  {
    int NumberOfChannels { get; }
    int Wavelength { get; }
    void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl);
    void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl);
    void RefreshCore();
    Task InitializeImageCollectionAsync(CancellationToken cancellationToken);
    Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken);
    Task CleanupImageCollectionAsync(CancellationToken cancellationToken);
  }
}
