/*
 * Validates arguments and device state before device operations run, and throws ArgumentException,
 * InvalidOperationException or NotSupportedException with a localized message that names the
 * device. One instance is bound to a single device and catalog provider in the constructor, and
 * every check reads both. Most checks cast the bound device or a module to a capability interface
 * and compare the input with limits read from it, so a caller must only use the checks that match
 * that device's type. Some checks expect an earlier one to have passed:
 * ThrowExceptionIfSwitchChannelOutOfRange looks up a switch that ThrowExceptionIfNoSwitchAtIndex
 * confirms exists.
 */
using System;
using System.Linq;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// Holds no mutable state, so each check depends only on its arguments and on what the bound
    /// device reports at the moment of the call.
    /// </summary>
    internal class DeviceExceptionDelegate
    {
        /// <summary>
        /// Supplies the name used in every message and is cast to a capability interface by many
        /// checks, such as IRLM, IPTM, IOSX or ISwitchController.
        /// </summary>
        private readonly IDevice parentDevice;
        /// <summary>
        /// CurrentCatalog is read on every throw rather than cached, so a message follows the
        /// catalog that is current when the check fails, not the one current at construction.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// Neither argument is checked for null here, so a null shows up only when a check reads
        /// it.
        /// </summary>
        public DeviceExceptionDelegate(IDevice parentDevice, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// A device counts as usable while it is still initializing, so that setup code inside
        /// PhysicalDevice or CompositeCybevelDevice can call guarded members before IsInitialized
        /// turns true. Any other device type is judged on IsInitialized alone.
        /// </summary>
        public void ThrowExceptionIfUninitialized()
        {
            // The switch yields false for any device type other than the two listed, which leaves
            // IsInitialized as the only test for those types.
            var deviceIsInitializing = parentDevice switch
            {
                PhysicalDevice physicalDevice => physicalDevice.IsInitializing,
                CompositeCybevelDevice compositeDevice => compositeDevice.IsInitializing,
                _ => false
            };
            
            if(!parentDevice.IsInitialized && !deviceIsInitializing)
            {
                // InvalidOperationException is used because the fault lies in the device's state,
                // not in an argument.
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} is uninitialized.", parentDevice.Name));
            }
        }

        /// <summary>
        /// The wavelength must be an exact member of Wavelengths, with no range tolerance: with a
        /// list of 1310 and 1550, a value of 1311 is rejected.
        /// </summary>
        public void ThrowExceptionIfUnsupportedWavelength(int wavelength)
        {
            // A direct cast, so a device that does not implement IWavelengthDevice throws
            // InvalidCastException here before any localized message is built.
            var wavelengthDevice = ((IWavelengthDevice)parentDevice);

            if(!wavelengthDevice.Wavelengths.Contains(wavelength))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} does not support wavelength {1}.", parentDevice.Name, wavelength));
            }
        }

        /// <summary>
        /// Both bounds are inclusive: with a minimum of 1260 and a maximum of 1650, both 1260 and
        /// 1650 pass and 1651 fails. The flag only changes the word used in the message, "detector"
        /// or "module".
        /// </summary>
        public void ThrowExceptionIfModuleWavelengthOutOfRange(IModule module, int wavelength, bool useDetectorTerminology)
        {
            // The as cast yields null for a module that lacks IDeviceWithWavelengthRange, and the
            // bound reads that follow would then throw NullReferenceException.
            IDeviceWithWavelengthRange wavelengthRanged = module as IDeviceWithWavelengthRange;
            if(wavelength < wavelengthRanged.MinimumWavelength || wavelength > wavelengthRanged.MaximumWavelength)
            {
                if(useDetectorTerminology)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} detector {1} wavelength out of range. Wavelength must be between {2} and {3}. Wavelength: {4}.", parentDevice.Name, module.Index, wavelengthRanged.MinimumWavelength, wavelengthRanged.MaximumWavelength, wavelength));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} wavelength out of range. Wavelength must be between {2} and {3}. Wavelength: {4}.", parentDevice.Name, module.Index, wavelengthRanged.MinimumWavelength, wavelengthRanged.MaximumWavelength, wavelength));
                }
            }
        }

        /// <summary>
        /// Two separate checks give distinct messages. With a MaximumAttenuation of 60, a value of
        /// -0.5 fails the first check, 60 passes, and 60.1 fails the second. A NaN value compares
        /// false with both bounds and so raises nothing here.
        /// </summary>
        public void ThrowExceptionIfModuleAttenuationOutOfRange(IAttenuatorModule attenuatorModule, double attenuation)
        {
            if(attenuation < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} attenuation out of range. Attenuation cannot be less than 0. Attenuation: {2}.", parentDevice.Name, attenuatorModule.Index, attenuation));
            }

            if(attenuation > attenuatorModule.MaximumAttenuation)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} attenuation out of range. Attenuation must be between 0 and {2}. Attenuation: {3}.", parentDevice.Name, attenuatorModule.Index, attenuatorModule.MaximumAttenuation, attenuation));
            }
        }

        /// <summary>
        /// The range is inclusive at both ends, and both limits are read from the module on each
        /// call.
        /// </summary>
        public void ThrowExceptionIfModuleAveragingTimeOutOfRange(IPowerMeterModule module, double averagingTime, bool useDetectorTerminology)
        {
            if(averagingTime < module.MinimumAveragingTime || averagingTime > module.MaximumAveragingTime)
            {
                if(useDetectorTerminology)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} detector {1} averaging time out of range. Averaging time must be between {2} and {3}. Averaging Time: {4}.", parentDevice.Name, module.Index, module.MinimumAveragingTime, module.MaximumAveragingTime, averagingTime));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} averaging time out of range. Averaging time must be between {2} and {3}. Averaging Time: {4}.", parentDevice.Name, module.Index, module.MinimumAveragingTime, module.MaximumAveragingTime, averagingTime));
                }
            }
        }

        /// <summary>
        /// A gain range is accepted only if some entry in GainRanges has both an equal LowerLimit
        /// and an equal UpperLimit. Matching on one limit alone is not enough, and an empty
        /// GainRanges rejects every request.
        /// </summary>
        public void ThrowExceptionIfUnsupportedGainRangeForModule(IPowerMeterModule module, GainRange gainRange, bool useDetectorTerminology)
        {
            if(!module.GainRanges.Any(moduleGainRange => moduleGainRange.LowerLimit == gainRange.LowerLimit && moduleGainRange.UpperLimit == gainRange.UpperLimit))
            {
                if(useDetectorTerminology)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} detector {1} does not support gain range {2}dBm to {3}dBm.", parentDevice.Name, module.Index, gainRange.UpperLimit, gainRange.LowerLimit));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} does not support gain range {2}dBm to {3}dBm.", parentDevice.Name, module.Index, gainRange.UpperLimit, gainRange.LowerLimit));
                }
            }
        }

        /// <summary>
        /// The range is inclusive: a module with a minimum of 1 and a maximum of 1000 logging
        /// points accepts 1 and 1000 but rejects 0 and 1001.
        /// </summary>
        public void ThrowExceptionIfModuleNumberOfLoggingPointsOutOfRange(IOPMModule module, int numberOfPoints, bool useDetectorTerminology)
        {
            if(numberOfPoints < module.MinimumNumberOfLoggingPoints || numberOfPoints > module.MaximumNumberOfLoggingPoints)
            {
                if(useDetectorTerminology)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} detector {1} number of logging points out of range. Number of points must be between {2} and {3}. Number of Points: {4}.", parentDevice.Name, module.Index, module.MinimumNumberOfLoggingPoints, module.MaximumNumberOfLoggingPoints, numberOfPoints));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} number of logging points out of range. Number of points must be between {2} and {3}. Number of Points: {4}.", parentDevice.Name, module.Index, module.MinimumNumberOfLoggingPoints, module.MaximumNumberOfLoggingPoints, numberOfPoints));
                }
            }
        }

        /// <summary>
        /// Only the Ignore member is rejected, so any other value passes, including a numeric value
        /// that has no named enum member.
        /// </summary>
        public void ThrowExceptionIfTriggerBehaviourModeIsIgnore(ETriggerBehaviourMode triggerBehaviourMode)
        {
            if(triggerBehaviourMode == ETriggerBehaviourMode.Ignore)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} trigger behaviour mode. Trigger behaviour mode cannot be \"Ignore\".", parentDevice.Name));
            }
        }

        /// <summary>
        /// Detectors are matched by their Index property, not by their position in the list. If the
        /// Detectors have indices 1 and 2, a request for 0 fails and the message lists "1,2".
        /// </summary>
        public void ThrowExceptionIfDetectorNotFound(int detector)
        {
            // The as cast yields null when the device does not implement IDetectorDevice, and
            // reading Detectors would then throw NullReferenceException.
            IDetectorDevice detectorWithDetectors = parentDevice as IDetectorDevice;

            if(!detectorWithDetectors.Detectors.Any(module => module.Index == detector))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} detector not found. {0} Detectors: {1}. Detector: {2}.", parentDevice.Name, string.Join(",", detectorWithDetectors.Detectors.Select(module => module.Index)), detector));
            }
        }

        /// <summary>
        /// Outputs are numbered from 1, so the valid range is 1 to NumberOfOutputs. With two
        /// outputs, 1 and 2 pass while 0 and 3 fail. The lower bound is tested first, so 0 gets the
        /// "less than 1" message even on a device with no outputs.
        /// </summary>
        public void ThrowExceptionIfOutputChannelOutOfRange(int output)
        {
            ILaserSource laserSource = parentDevice as ILaserSource;

            if(output < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} output channel out of range. Output channel cannot be less than 1. Output: {1}.", parentDevice.Name, output));
            }

            if(output > laserSource.NumberOfOutputs)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} output channel out of range. {0} has {1} outputs. Output: {2}.", parentDevice.Name, laserSource.NumberOfOutputs, output));
            }
        }

        /// <summary>
        /// Inputs follow the same numbering from 1 as outputs: the valid range is 1 to
        /// NumberOfInputs, inclusive.
        /// </summary>
        public void ThrowExceptionIfInputChannelOutOfRange(int input)
        {
            IDeviceWithInputs deviceWithInputs = parentDevice as IDeviceWithInputs;

            if(input < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} input channel out of range. Input channel cannot be less than 1. Input: {1}.", parentDevice.Name, input));
            }

            if(input > deviceWithInputs.NumberOfInputs)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} input channel out of range. {0} has {1} inputs. Input: {2}.", parentDevice.Name, deviceWithInputs.NumberOfInputs, input));
            }
        }

        /// <summary>
        /// Module indices start at 0, so the valid range is 0 to NumberOfModules - 1. With four
        /// modules, 0 to 3 pass and 4 fails.
        /// </summary>
        public void ThrowExceptionIfModuleOutOfRange(int moduleIndex)
        {
            IModuleController moduleController = parentDevice as IModuleController;

            if(moduleIndex < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module out of range. Module index cannot be less than 0. Module Index: {1}.", parentDevice.Name, moduleIndex));
            }

            if(moduleIndex >= moduleController.NumberOfModules)
            {
                // A single-module device gets a message worded in the singular, and every other
                // count uses the plural message.
                if(moduleController.NumberOfModules == 1)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module out of range. {0} only has 1 module. Module Index: {2}.", parentDevice.Name, moduleController.NumberOfModules, moduleIndex));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module out of range. {0} only has {1} modules. Module Index: {2}.", parentDevice.Name, moduleController.NumberOfModules, moduleIndex));
                }
            }
        }

        /// <summary>
        /// Only 0 and 1 are valid. The module wording appears only when a moduleIndex is given and
        /// hideModuleTerminology is false, and by default it is hidden.
        /// </summary>
        public void ThrowExceptionIfWaveplateOutOfRange(int waveplate, int? moduleIndex = null, bool hideModuleTerminology = true)
        {
            if(waveplate != 0 && waveplate != 1)
            {
                if(moduleIndex != null && !hideModuleTerminology)
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} waveplate out of range. Waveplate must be 0 or 1. Waveplate: {2}.", parentDevice.Name, moduleIndex, waveplate));
                }
                else
                {
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} waveplate out of range. Waveplate must be 0 or 1. Waveplate: {1}.", parentDevice.Name, waveplate));
                }
            }
        }

        /// <summary>
        /// Only Unknown is rejected, so every other polarization state passes.
        /// </summary>
        public void ThrowExceptionIfPolarizationStateIsUnknown(EPolarizationState polarizationState)
        {
            if(polarizationState == EPolarizationState.Unknown)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} polarization state. Polarization state cannot be set to Unknown.", parentDevice.Name));
            }
        }

        /// <summary>
        /// This overload finds the module by its position in the IOVA Modules and does not check
        /// moduleIndex itself. Callers must first confirm the index is valid, for example with
        /// ThrowExceptionIfModuleOutOfRange.
        /// </summary>
        public void ThrowExceptionIfModuleAttenuationOutOfRange(int moduleIndex, double attenuation)
        {
            IOVA oVA = parentDevice as IOVA;

            if(attenuation < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} channel out of range. Module channel cannot be less than 0. Channel: {2}.", parentDevice.Name, moduleIndex, attenuation));
            }

            // The upper bound is inclusive, so an attenuation equal to the module's
            // MaximumAttenuation passes.
            if(attenuation > oVA.Modules[moduleIndex].MaximumAttenuation)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} channel out of range. Module only has {2} channels. Channel: {3}.", parentDevice.Name, moduleIndex, oVA.Modules[moduleIndex].MaximumAttenuation, attenuation));
            }
        }

        /// <summary>
        /// Switches are matched by their Index property. FirstOrDefault returns null when none
        /// matches, and that null is what triggers the exception.
        /// </summary>
        public void ThrowExceptionIfNoSwitchAtIndex(int switchIndex)
        {
            ISwitchController switchDevice = parentDevice as ISwitchController;
            if(switchDevice.Switches.FirstOrDefault(deviceSwitch =>  deviceSwitch.Index == switchIndex) == null)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} has no switch at switch index {1}.", parentDevice.Name, switchIndex));
            }
        }

        /// <summary>
        /// The valid channel range is 0 to the switch's NumberOfChannels, both ends inclusive.
        /// </summary>
        public void ThrowExceptionIfSwitchChannelOutOfRange(int switchIndex, int channel)
        {
            ISwitchController switchDevice = parentDevice as ISwitchController;

            if(channel < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} switch {1} channel out of range. Switch channel cannot be less than 0. Channel: {2}.", parentDevice.Name, switchIndex, channel));
            }

            // First throws InvalidOperationException with no localized text when no switch has
            // this index. Run ThrowExceptionIfNoSwitchAtIndex first to get the proper message. A
            // negative channel is rejected above before this lookup, so it gets the channel
            // message even when the switch is missing.
            DeviceSwitch deviceSwitch = switchDevice.Switches.First(controlledSwitch => controlledSwitch.Index == switchIndex);

            if(channel > deviceSwitch.NumberOfChannels)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} switch {1} channel out of range. Switch has {2} channels. Channel: {3}.", parentDevice.Name, switchIndex, deviceSwitch.NumberOfChannels, channel));
            }
        }

        /// <summary>
        /// Resolves the module by its position in the IOSX Modules and then hands the range checks
        /// to the ISwitchModule overload. The position itself is not validated here.
        /// </summary>
        public void ThrowExceptionIfModuleChannelOutOfRange(int moduleIndex, int channel)
        {
            IOSX oSX = parentDevice as IOSX;

            ThrowExceptionIfModuleChannelOutOfRange(oSX.Modules[moduleIndex], channel);
        }

        /// <summary>
        /// The valid range is 0 to NumberOfChannels inclusive: a module with 8 channels accepts 0
        /// through 8 and rejects 9.
        /// </summary>
        public void ThrowExceptionIfModuleChannelOutOfRange(ISwitchModule module, int channel)
        {
            if(channel < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} channel out of range. Module channel cannot be less than 0. Channel: {2}.", parentDevice.Name, module.Index, channel));
            }

            if(channel > module.NumberOfChannels)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} channel out of range. Module only has {2} channels. Channel: {3}.", parentDevice.Name, module.Index, module.NumberOfChannels, channel));
            }
        }

        /// <summary>
        /// Works like the channel overload above: it resolves the module by its position in the
        /// IOSX Modules and delegates the check.
        /// </summary>
        public void ThrowExceptionIfModuleCommonOutOfRange(int moduleIndex, int common)
        {
            IOSX oSX = parentDevice as IOSX;
            ThrowExceptionIfModuleCommonOutOfRange(oSX.Modules[moduleIndex], common);
        }

        /// <summary>
        /// Common channels are numbered from 1, unlike the switch channels above that start at 0,
        /// so the valid range is 1 to NumberOfCommons.
        /// </summary>
        public void ThrowExceptionIfModuleCommonOutOfRange(ISwitchModule module, int common)
        {
            if(common < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} common channel out of range. Module common channel cannot be less than 1. Common channel: {2}.", parentDevice.Name, module.Index, common));
            }

            if(common > module.NumberOfCommons)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} module {1} common channel out of range. Module only has {2} common channels. Common channel: {3}.", parentDevice.Name, module.Index, module.NumberOfCommons, common));
            }
        }

        /// <summary>
        /// For integers, the test "&lt;= 0" is the same as "&lt; 1", so the valid range is 1 to
        /// ptm.NumberOfChannels. With 12 channels, 0 and 13 fail.
        /// </summary>
        public void ThrowExceptionIfPTMChannelOutOfRange(int channel)
        {
            IPTM ptm = parentDevice as IPTM;

            if(channel <= 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} channel out of range. Channel cannot be less than 1. Channel: {1}.", parentDevice.Name, channel));
            }

            if(channel > ptm.NumberOfChannels)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} channel out of range. {0} has {1} channels. Channel: {2}.", parentDevice.Name, ptm.NumberOfChannels, channel));
            }
        }

        /// <summary>
        /// This checks a count rather than a channel number: it must be at least 1 and must not
        /// exceed the channels the device reports.
        /// </summary>
        public void ThrowExceptionIfPTMNumberOfChannelsOutOfRange(int numberOfChannels)
        {
            IPTM ptm = parentDevice as IPTM;

            if(numberOfChannels <= 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} number of channels out of range. Channel cannot be less than 1. Channel: {1}.", parentDevice.Name, numberOfChannels));
            }

            if(numberOfChannels > ptm.NumberOfChannels)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} number of channels out of range. {0} has {1} channels. Channel: {2}.", parentDevice.Name, ptm.NumberOfChannels, numberOfChannels));
            }
        }

        /// <summary>
        /// Only the lower bound is checked, so any positive count passes and any upper limit must
        /// be enforced elsewhere.
        /// </summary>
        public void ThrowExceptionIfSegmentedMappingNumberOfChannelsOutOfRange(int numberOfChannels)
        {
            if(numberOfChannels <= 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} number of channels out of range. Channel cannot be less than 1. Channel: {1}.", parentDevice.Name, numberOfChannels));
            }
        }

        /// <summary>
        /// GetMappingInProgress is queried on every call, so the check reflects the device at that
        /// moment. The operationDescription text fills the "Cannot {1}" phrase, so it should read
        /// as a verb phrase.
        /// </summary>
        public void ThrowExceptionIfMappingInProgress(string operationDescription)
        {
            IRDP rdp = parentDevice as IRDP;

            if(rdp.GetMappingInProgress())
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} polarity mapping operation in progress. Cannot {1} while a polarity mapping operation is in progress.", parentDevice.Name, operationDescription));
            }
        }

        /// <summary>
        /// Reads SegmentedMappingInProgress through the IInternalRDP interface, which is separate
        /// from the GetMappingInProgress query used by the general mapping checks.
        /// </summary>
        public void ThrowExceptionIfSegmentedMappingNotInProgress(string operationDescription)
        {
            IInternalRDP rdp = parentDevice as IInternalRDP;
            if(!rdp.SegmentedMappingInProgress)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("No segmented {0} polarity mapping operation is in progress. Cannot {1} if no segmented polarity mapping operation is in progress.", parentDevice.Name, operationDescription));
            }
        }

        /// <summary>
        /// The inverse of ThrowExceptionIfMappingInProgress: this one throws when
        /// GetMappingInProgress reports no mapping.
        /// </summary>
        public void ThrowExceptionIfMappingNotInProgress(string operationDescription)
        {
            IRDP rdp = parentDevice as IRDP;
            if(!rdp.GetMappingInProgress())
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("No {0} polarity mapping operation is in progress. Cannot {1} if no polarity mapping operation is in progress.", parentDevice.Name, operationDescription));
            }
        }

        /// <summary>
        /// Reads MultiCableMappingInProgress, a flag separate from SegmentedMappingInProgress, so
        /// each kind of operation requires its own flag to be set.
        /// </summary>
        public void ThrowExceptionIfMultiCableMappingNotInProgress(string operationDescription)
        {
            IInternalRDP rdp = parentDevice as IInternalRDP;
            if(!rdp.MultiCableMappingInProgress)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("No multi-cable segmented {0} polarity mapping operation is in progress. Cannot {1} if no multi-cable segmented polarity mapping operation is in progress.", parentDevice.Name, operationDescription));
            }
        }

        /// <summary>
        /// The upper bound comes from the caller as the channel count of the operation under way
        /// rather than from the device. With 12 channels, the valid range is 1 to 12.
        /// </summary>
        public void ThrowExceptionIfSegmentedMappingChannelOutOfRange(int channel, int numberOfChannels)
        {   
            if(channel <= 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} segmented polarity mapping operation channel out of range. Channel cannot be less than 1. Channel: {1}.", parentDevice.Name, channel));
            }
            
            if(channel > numberOfChannels)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} segmented polarity mapping operation channel out of range. Operation in progress for {1} channels. Channel: {2}.", parentDevice.Name, numberOfChannels, channel));
            }
        }

        /// <summary>
        /// A null expectedMapping skips the check entirely. Otherwise the count must equal the
        /// list's Count, and null entries still count: 12 channels against a list of 8 entries
        /// fails.
        /// </summary>
        public void ThrowExceptionIfNumberOfChannelsDoesNotMatchExpectedMapping(int numberOfChannels, System.Collections.Generic.List<int?> expectedMapping)
        {
            if(expectedMapping != null && numberOfChannels != expectedMapping.Count)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} polarity mapping number of channels does not match the expected mapping count. Number of Channels: {1}. Expected Mapping Count: {2}.", parentDevice.Name, numberOfChannels, expectedMapping.Count));
            }
        }

        /// <summary>
        /// The checks are staged so each case gets its own message. By the second test null has
        /// already been rejected, so only "" can reach it. The third catches strings made only of
        /// whitespace, such as "  ". Nothing else about the hostname's format is checked.
        /// </summary>
        public void ThrowExceptionIfHostnameIsInvalid(string hostname)
        {
            if(hostname == null)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} hostname is invalid. Hostname cannot be null. Hostname: null.", parentDevice.Name));
            }

            if(string.IsNullOrEmpty(hostname))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} hostname is invalid. Hostname cannot be an empty string. Hostname: {1}.", parentDevice.Name, hostname));
            }

            if(string.IsNullOrWhiteSpace(hostname))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} hostname is invalid. Hostname cannot be whitespace. Hostname: {1}.", parentDevice.Name, hostname));
            }
        }

        /// <summary>
        /// This depends on the SupportsILResolution flag that the RLM reports. The message includes
        /// the device's FirmwareVersion so the user can compare it with the requirement.
        /// </summary>
        public void ThrowExceptionIfILResolutionNotSupported()
        {
            IRLM rlm = parentDevice as IRLM;
            if(!rlm.SupportsILResolution)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} does not support IL resolution operations. Firmware version 02.03.00 is required. {0} has firmware version {1}.", parentDevice.Name, parentDevice.FirmwareVersion));
            }
        }

        /// <summary>
        /// Only OneDigit is rejected, so every other resolution value passes.
        /// </summary>
        public void ThrowExceptionIfILResolutionIs1Digit(EResolution resolution)
        {
            if(resolution == EResolution.OneDigit)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} IL resolution. IL resolution cannot be 1 digit.", parentDevice.Name));
            }
        }

        /// <summary>
        /// Always throws, so a call to it never returns normally. Note that the message places the
        /// operation name first and the device name second.
        /// </summary>
        public void ThrowNotSupportedException(string operationName)
        {
            throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString("{0} operation is not supported by {1} devices.", operationName, parentDevice.Name));
        }

        /// <summary>
        /// A cable offset of 0 is allowed. The cable number is used only in the message.
        /// </summary>
        public void ThrowExceptionIfCableOffsetIsLessThanZero(int cable, int cableOffset)
        {
            if(cableOffset < 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} cable offset for cable {1}. Cable offset cannot be less than 0.", parentDevice.Name, cable));
            }
        }

        /// <summary>
        /// At least one fiber is required, and no upper limit is checked here.
        /// </summary>
        public void ThrowExceptionIfCableNumberOfFibersOutOfRange(int cable, int numberOfFibers)
        {
            if(numberOfFibers <= 0)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} cable {1} number of fibers out of range. Number of fibers cannot be less than 1. Number of Fibers: {2}.", parentDevice.Name, cable, numberOfFibers));
            }
        }

        /// <summary>
        /// Cables are numbered from 1, up to the cable count the caller supplies for the operation
        /// under way. With 3 cables, 0 and 4 fail.
        /// </summary>
        public void ThrowExceptionIfCableOutOfRange(int cable, int numberOfCables)
        {
            if(cable < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} multi-cable segmented polarity mapping operation cable out of range. Cable cannot be less than 1. Cable: {1}.", parentDevice.Name, cable));
            }

            if(cable > numberOfCables)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} multi-cable segmented polarity mapping operation cable out of range. Operation in progress for {1} cables. Cable: {2}.", parentDevice.Name, numberOfCables, cable));
            }
        }

        /// <summary>
        /// Fibers are numbered from 1 up to numberOfFibers. The cable number only goes into the
        /// message.
        /// </summary>
        public void ThrowExceptionIfFiberOutOfRange(int cable, int fiber, int numberOfFibers)
        {
            if(fiber < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} multi-cable segmented polarity mapping operation fiber out of range for cable {1}. Fiber cannot be less than 1. Fiber: {2}.", parentDevice.Name, cable, fiber));
            }

            if(fiber > numberOfFibers)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} multi-cable segmented polarity mapping operation fiber out of range for cable {1}. Cable has {2} fibers. Fiber: {3}.", parentDevice.Name, cable, numberOfFibers, fiber));
            }
        }

        /// <summary>
        /// The caller supplies the capability flag, and the device itself is not consulted.
        /// </summary>
        public void ThrowExceptionIfMapPolarityOperationNotSupported(bool rdpSupportsMapPolarityOperation)
        {
            if(!rdpSupportsMapPolarityOperation)
            {
                throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString("{0} does not support the basic map polarity operation. {0} only supports segmented polarity mapping operations.", parentDevice.Name));
            }
        }

        /// <summary>
        /// Throws only when all three conditions hold: single-mode fiber, no maximum-resolution
        /// support, and MaximumResolution requested. Any other fiber type or mode passes regardless
        /// of the support flag.
        /// </summary>
        public void ThrowExceptionIfSingleModeAndMaximumResolutionRLNotSupported(ERLMode rlMode)
        {
            IRLM rlm = parentDevice as IRLM;
            if(rlm.Fiber.FiberType == EFiberType.SingleMode && !rlm.SupportsMaximumResolutionRL && rlMode == ERLMode.MaximumResolution)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} does not support maximum resolution RL mode. Firmware version 02.08.05 is required. {0} has firmware version {1}.", parentDevice.Name, parentDevice.FirmwareVersion));
            }
        }

        /// <summary>
        /// The mode must be in SupportedRLModes, and the message lists those modes joined by ", "
        /// so the user sees the valid choices.
        /// </summary>
        public void ThrowExceptionIfRLModeNotSupported(ERLMode rlMode)
        {
            IRLM rlm = parentDevice as IRLM;
            if(!rlm.SupportedRLModes.Contains(rlMode))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} does not support RL mode. Supported RL modes: {1}. RL mode: {2}.", parentDevice.Name, string.Join(", ", rlm.SupportedRLModes), rlMode));
            }
        }

        /// <summary>
        /// Only Unknown is rejected. This check does not consult SupportedRLModes.
        /// </summary>
        public void ThrowExceptionIfRLModeIsUnknown(ERLMode rlMode)
        {
            if(rlMode == ERLMode.Unknown)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} RL mode. RL mode cannot be Unknown.", parentDevice.Name));
            }
        }

        /// <summary>
        /// The as cast assumes an ILaserSource. InvalidOperationException is used because the limit
        /// is a device capability, not a bad argument.
        /// </summary>
        public void ThrowExceptionIfTurningOffLaserNotSupported()
        {
            ILaserSource laserSource = parentDevice as ILaserSource;

            if (!laserSource.SupportsTurningOffLaser)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} does not support turning off the laser.", parentDevice.Name));
            }
        }

        /// <summary>
        /// Like the RL mode check, the mode must be in SupportedLengthModes, and those modes are
        /// listed in the message.
        /// </summary>
        public void ThrowExceptionIfLengthModeNotSupported(ELengthMode lengthMode)
        {
            IRLM rlm = parentDevice as IRLM;
            if(!rlm.SupportedLengthModes.Contains(lengthMode))
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} does not support length mode. Supported length modes: {1}. Length mode: {2}.", parentDevice.Name, string.Join(", ", rlm.SupportedLengthModes), lengthMode));
            }
        }
    }
}
