/*
 * Drives a PTM for RD-P image collection. RefreshCore copies the channel count from the PTM.
 * ConfigureCameraSettings puts the camera into fixed manual settings and hands gain and exposure
 * to ConfigureCameraLossCompensationSettings, which accepts loss compensation only up to 10 unless
 * custom values are given. Collection calls InitializeImageCollectionAsync to take remote control,
 * then PrepareOutputForImageCollectionAsync once per output, then CleanupImageCollectionAsync to
 * stop the laser and return to local control.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Extensions;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity;
using System;
using System.Threading;
using System.Threading.Tasks;
using TIS.Imaging;

namespace Cybevel.Hardware.Devices.Polarity
{
  [GenerateSyncMethods]
  internal partial class RDPPTMCore : IRDPCore
  {
    public int NumberOfChannels { get; private set; }
    public int Wavelength { get; private set; }

    /// <summary>
    /// The PTM this core controls; it is also cast to ICybevelDevice to change interaction mode.
    /// </summary>
    IPTM ptm;
    /// <summary>
    /// Supplies the current catalog used to localize the exception messages.
    /// </summary>
    private ICatalogProvider catalogProvider;

    public RDPPTMCore(IPTM ptm, ICatalogProvider catalogProvider)
    {
      this.ptm = ptm;
      this.catalogProvider = catalogProvider;
    }

    public void RefreshCore()
    {
      // Re-reads the channel count so it follows the PTM's current hardware.
      NumberOfChannels = ptm.NumberOfChannels;
    }

    public void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
    {
      // Fixed 8-bit mono 1920x1080 format at 15 fps.
      imagingControl.VideoFormat = "Y800 (1920x1080)";
      imagingControl.DeviceFrameRate = 15;
      // Automatic gain and exposure are switched off first so the manual values written by
      // ConfigureCameraLossCompensationSettings take effect.
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Auto).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Auto).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_AutoFunctionsROI, VCDGUIDs.VCDElement_Value).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipHorizontal, VCDGUIDs.VCDElement_Value).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipVertical, VCDGUIDs.VCDElement_Value).Switch = false;
      ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);
      // Gamma, brightness and denoise are set after gain and exposure; brightness is 0 here, where
      // the RLM core uses 2048.
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gamma, VCDGUIDs.VCDElement_Value).Value = 500;
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Brightness, VCDGUIDs.VCDElement_Value).Value = 0;
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Denoise, VCDGUIDs.VCDElement_Value).Value = 25;
    }

    public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
    {
      // Custom mode bypasses the loss-compensation table and writes the user's gain and exposure
      // as given.
      if (cameraSettings.Mode == ECameraMode.Custom)
      {
        imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Gain;
        imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Exposure;
      }
      else
      {
        // Only loss compensation of 10 or less is usable: e.g. 8 gives gain 100 and exposure -5,
        // while 12 or 20 reaches one of the throwing branches below.
        if (cameraSettings.LossCompensation <= 10)
        {
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 100;
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -5;
        }
        else if (cameraSettings.LossCompensation > 10 && cameraSettings.LossCompensation <= 14)
        {
          throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the PTM RD-P. The PTM RD-P only supports input power up to -10dBm."));
        }
        else if (cameraSettings.LossCompensation > 14)
        {
          throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the PTM RD-P. The PTM RD-P only supports input power up to -10dBm."));
        }
        else
        {
          throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the PTM RD-P. The PTM RD-P only supports input power up to -10dBm."));
        }
      }
    }

    [GenerateSyncMethod]
    public async Task InitializeImageCollectionAsync(CancellationToken cancellationToken)
    {
      // Switches the PTM to remote control before any output is prepared.
      await ((ICybevelDevice)ptm).SetInteractionModeAsync(EInteractionMode.Remote, default);
    }

    [GenerateSyncMethod]
    public async Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken)
    {
      #region Prepare Camera & Laser
      // Turns on the PTM's VFL mode for the given output number, which is passed through
      // unchanged.
      await ptm.TurnOnVFLModeAsync(output, default);
      #endregion
    }

    [GenerateSyncMethod]
    public async Task CleanupImageCollectionAsync(CancellationToken cancellationToken)
    {
      // The laser is turned off while the PTM is still in remote mode, and only then is control
      // handed back to local.
      await ptm.TurnOffLaserAsync(cancellationToken);
      await ((ICybevelDevice)ptm).SetInteractionModeAsync(EInteractionMode.Local, default);
    }
  }
}
