/*
 * Drives an RLM and its optical switches for RD-P image collection. RefreshCore works out which
 * switches carry the outputs, how many outputs there are in total and which wavelength to use, and
 * it must run before the collection methods that read this state. Camera setup matches the PTM
 * core except for brightness and a gain and exposure table banded by loss compensation and the
 * isRDSP flag. Collection takes remote control and starts the laser, maps each output onto a
 * switch and channel, then stops the laser, returns to local control and resets the switches in
 * the background.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TIS.Imaging;

namespace Cybevel.Hardware.Devices.Polarity
{
  [GenerateSyncMethods]
  internal partial class RDPRLMCore : IRDPCore
  {
    public int NumberOfChannels { get; private set; }
    /// <summary>
    /// Position of the chosen wavelength within rlm.Wavelengths, used to turn the laser on.
    /// </summary>
    public int RLMWavelengthIndex { get; private set; }
    public int Wavelength { get; private set; }

    IRLM rlm;
    private ICatalogProvider catalogProvider;
    /// <summary>
    /// Selects the alternative gain and exposure values in ConfigureCameraLossCompensationSettings.
    /// </summary>
    private bool isRDSP;

    /// <summary>
    /// Indexes of the switches that carry outputs, in order; set by RefreshCore and read by
    /// PrepareOutputForImageCollectionAsync and CleanupImageCollectionAsync.
    /// </summary>
    List<int> rlmSwitchIndexes;

    public RDPRLMCore(IRLM rlm, bool isRDSP, ICatalogProvider catalogProvider)
    {
      this.rlm = rlm;
      this.isRDSP = isRDSP;
      this.catalogProvider = catalogProvider;
    }

    public void RefreshCore()
    {
      // Three switches whose first has more than one channel are treated as the layout below; e.g.
      // two 8-channel output switches give 16 outputs.
      if (rlm.Switches.Count == 3 && rlm.Switches[0].NumberOfChannels > 1)
      {
        // RLM-BS Standard variant
        // 0: Switch with 2 channels (ONT / OLT)
        // 1: OSW-8-M8 (OUT 1-8)
        // 2: OSW-8-M8 (OUT 9-16)
        rlmSwitchIndexes = new List<int>() { 1, 2 };
        NumberOfChannels = rlm.Switches[1].NumberOfChannels + rlm.Switches[2].NumberOfChannels;
      }
      else
      {
        // Otherwise the first switch with a nonzero Index carries all outputs.
        var switchModule = rlm.Switches.FirstOrDefault(switchModule => switchModule.Index != 0);
        if (switchModule == null)
        {
          // With no such switch, switch 0 is used if it has at least 2 channels; with fewer,
          // switch 0 and one channel are still recorded before the exception is thrown.
          switchModule = rlm.Switches[0];
          if (switchModule.NumberOfChannels < 2)
          {
            rlmSwitchIndexes = new List<int>() { 0 };
            NumberOfChannels = 1;
            throw new CompositeDeviceHardwareException(catalogProvider.CurrentCatalog.GetString("RD-P component RLM no longer meets the RD-P hardware requirements. The RLM must have an OSX connected to be used in an RD-P."));
          }
        }
        rlmSwitchIndexes = new List<int>() { switchModule.Index };
        NumberOfChannels = switchModule.NumberOfChannels;
      }
      // Picks the first wavelength equal to 1310 or 1300; FindIndex gives -1 if neither is listed.
      RLMWavelengthIndex = rlm.Wavelengths.FindIndex(wavelength => wavelength is 1310 or 1300);
      Wavelength = rlm.Wavelengths[RLMWavelengthIndex];
    }

    public void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
    {
      imagingControl.VideoFormat = "Y800 (1920x1080)";
      imagingControl.DeviceFrameRate = 15;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Auto).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Auto).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_AutoFunctionsROI, VCDGUIDs.VCDElement_Value).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipVertical, VCDGUIDs.VCDElement_Value).Switch = false;
      imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipHorizontal, VCDGUIDs.VCDElement_Value).Switch = false;
      ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gamma, VCDGUIDs.VCDElement_Value).Value = 500;
      // Brightness is 2048 here, where the PTM core uses 0.
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Brightness, VCDGUIDs.VCDElement_Value).Value = 2048;
      imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Denoise, VCDGUIDs.VCDElement_Value).Value = 25;
    }

    public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
    {
      if (cameraSettings.Mode == ECameraMode.Custom)
      {
        imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Gain;
        imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Exposure;
      }
      else
      {
        // The bands are up to 10, over 10 to 14, over 14 to 18, and above 18. For example, 12
        // gives gain 350 and exposure -5 without isRDSP, and gain 400 and exposure -4 with it.
        if (cameraSettings.LossCompensation <= 10)
        {
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value =  isRDSP? 400 : 250;
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -5;
        }
        else if (cameraSettings.LossCompensation > 10 && cameraSettings.LossCompensation <= 14)
        {
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = isRDSP? 400 : 350;
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = isRDSP? -4 : -5;
        }
        else if (cameraSettings.LossCompensation > 14 && cameraSettings.LossCompensation <= 18)
        {
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 400;
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = isRDSP? -3 : -4;
        }
        else
        {
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 400;
          imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -3;
        }
      }
    }

    [GenerateSyncMethod]
    public async Task InitializeImageCollectionAsync(CancellationToken cancellationToken)
    {
      // Remote mode is taken before the laser and output channel are commanded.
      await ((ICybevelDevice)rlm).SetInteractionModeAsync(EInteractionMode.Remote, default);
      // The laser starts at the wavelength chosen by RefreshCore and is routed to output channel
      // 1.
      await ((ILaserSource)rlm).TurnOnLaserAsync(rlm.Wavelengths[RLMWavelengthIndex], cancellationToken);
      await ((ILaserSource)rlm).ChangeOutputChannelAsync(1, cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken)
    {
      // Converts a 1-based output into a switch index and local channel by subtracting each
      // switch's channel count. For example, with switches 1 and 2 of 8 channels each, output 11
      // becomes switch 2, channel 3. This relies on the output switches having consecutive indexes
      // starting at rlmSwitchIndexes[0].
      var currentSwitchIndex = rlmSwitchIndexes[0];
      while (output > rlm.Switches[currentSwitchIndex].NumberOfChannels)
      {
        output -= rlm.Switches[currentSwitchIndex].NumberOfChannels;
        currentSwitchIndex++;
      }

      await ((ISwitchController)rlm).ChangeSwitchChannelAsync(currentSwitchIndex, output, cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task CleanupImageCollectionAsync(CancellationToken cancellationToken)
    {
      // The laser is turned off and control returned to local before the switch reset.
      await ((ILaserSource)rlm).TurnOffLaserAsync(cancellationToken);
      await ((ICybevelDevice)rlm).SetInteractionModeAsync(EInteractionMode.Local, default);

      // The switch reset is not awaited. The method returns at once, each output switch is moved
      // back to channel 1 in the background, and any failure there is swallowed.
      _ = Task.Run(async () =>
      {
        var deviceSwitchAndChannelPair = rlmSwitchIndexes.Select(rlmSwitchIndex => new DeviceSwitchAndChannelPair(rlmSwitchIndex, 1)).ToList();
        try
        {
          await ((ISwitchController)rlm).ChangeMultipleSwitchesChannelsAsync(deviceSwitchAndChannelPair, cancellationToken);
        }
        catch (Exception) { }
      });
    }
  }
}
