/*
 * Turns the text that a modular instrument returns to a module information query into module
 * objects. CreateModule reads the first comma-separated field without regard to case and hands the
 * whole reply to a builder for that kind. The OSX, OVA and other builders are public and also take
 * their own reply formats directly. Each builder splits the reply on commas, checks the field
 * count, and parses counts, wavelengths, fiber type, core size or attenuation in order; it then
 * passes the values, the connection and the catalog provider into a new module. Any field that
 * fails a check goes to a Throw helper at the bottom, which throws an
 * UnexpectedDeviceResponseException with a localized message naming the device and module index.
 */
using System;
using System.Collections.Generic;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Modular
{
    internal partial class ModuleFactory
    {
        /// <summary>
        /// Supplies the current message catalog for every error text below, and is also handed to
        /// each module the factory builds.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Created once in the constructor and reused by every call. The fiber and core size
        /// converters turn reply fields into EFiberType and ECoreSize values, and callers catch
        /// anything they throw and report it as a bad field.
        /// </summary>
        private readonly FiberTypeConverter fiberTypeConverter;
        private readonly CoreSizeConverter coreSizeConverter;
        /// <summary>
        /// The three module-type converters are only handed to GetModuleParams, which returns the
        /// parsed type together with the field array that the builders then index.
        /// </summary>
        private readonly SourceModuleTypeConverter sourceModuleTypeConverter;
        private readonly SwitchModuleTypeConverter switchModuleTypeConverter;
        private readonly AttenuatorModuleTypeConverter attenuatorModuleTypeConverter;

        /// <summary>
        /// Only the catalog provider comes from outside; the converters are built here, so a
        /// factory can parse replies as soon as it is constructed.
        /// </summary>
        public ModuleFactory(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
            fiberTypeConverter = new FiberTypeConverter();
            coreSizeConverter = new CoreSizeConverter();
            sourceModuleTypeConverter = new SourceModuleTypeConverter();
            switchModuleTypeConverter = new SwitchModuleTypeConverter();
            attenuatorModuleTypeConverter = new AttenuatorModuleTypeConverter();
        }

        #region XCS
    
        /// <summary>
        /// Dispatches on the first comma-separated field, upper-cased, so that "route,..." and
        /// "ROUTE,..." both reach the switch builder. The full unsplit reply is passed on, so each
        /// builder splits it again. LAS and SOURCE share the source builder, and SENSE always asks
        /// the power meter builder for detector wording.
        /// </summary>
        public IModule CreateModule(IModuleController moduleController, int moduleIndex, string moduleInfoResponse, IConnection connection)
        {
            var moduleKind = moduleInfoResponse.Split(',')[0].ToUpper();

            switch (moduleKind)
            {
                case "LAS":
                case "SOURCE":
                    return CreateXCSSourceModule(moduleController, moduleIndex, moduleInfoResponse, connection);
                case "ROUTE":
                    return CreateXCSSwitchModule(moduleController, moduleIndex, moduleInfoResponse, connection);
                case "POLARIZATION":
                    return CreateXCSPolarizationControllerModule(moduleController, moduleIndex, moduleInfoResponse, connection);
                case "SENSE":
                    return CreateXCSPowerMeterModule(moduleController, moduleIndex, moduleInfoResponse, connection, true);
                case "ATTENUATION":
                    return CreateXCSAttenuatorModule(moduleController, moduleIndex, moduleInfoResponse, connection);
                 // Any other kind word, including an empty first field, ends in
                 // NotImplementedException rather than an UnexpectedDeviceResponseException.
                 default:
                    throw new NotImplementedException("Module creating has not been implemented for the input module type.");
            }
        }

        #endregion

        #region OSX

        /// <summary>
        /// Builds a switch module from two replies: the information reply gives the common-channel
        /// count and optional fiber data, and the separate channels reply gives the channel count.
        /// </summary>
        public ISwitchModule CreateOSXModule(IOSX osx, int moduleIndex, string moduleInfoResponse, string moduleChannelsResponse, IConnection connection)
        {
            var info = moduleInfoResponse.Split(',');

            // One field means counts only, and fiber type and core size then stay Unknown. Three
            // fields add fiber type and core size. Any other count is rejected before a field is
            // read.
            if (info.Length != 1 && info.Length != 3)
                ThrowIncorrectResponseFormatException(osx, moduleIndex, moduleInfoResponse, false);

            // The first field must split on 'x' into exactly two parts. Only the part before the
            // 'x' is used; the channel count comes from moduleChannelsResponse instead.
            var commonChannelsInfo = info[0].Split('x');
            if (commonChannelsInfo.Length != 2)
                ThrowIncorrectResponseFormatException(osx, moduleIndex, moduleInfoResponse, false);            

            // Quote marks are stripped and then the final character is dropped. For example, a
            // part holding a quote mark, 4 and a trailing space becomes "4 " and then "4" before
            // parsing.
            var commonChannelsResponse = commonChannelsInfo[0].Replace('\"'.ToString(), string.Empty);
            commonChannelsResponse = commonChannelsResponse.Substring(0, commonChannelsResponse.Length - 1);

            if (!int.TryParse(commonChannelsResponse, out var commonChannels))
                ThrowInvalidCommonChannelResponseException(osx, moduleIndex, commonChannelsResponse, moduleInfoResponse);
            
            // A zero or negative count parses but is still rejected; the Throw helpers always
            // throw, so the module is never built with such a count.
            if (commonChannels < 1)
                ThrowCommonChannelsLessThanOneException(osx, moduleIndex, commonChannels);

            // Only quote marks are removed from the channels reply. int.TryParse accepts leading
            // and trailing whitespace with its default style, so surrounding spaces still parse.
            moduleChannelsResponse = moduleChannelsResponse.Replace('\"'.ToString(), string.Empty);
            if (!int.TryParse(moduleChannelsResponse, out var channels))
                ThrowInvalidChannelResponseException(osx, moduleIndex, moduleChannelsResponse);

            if (channels < 1)
                ThrowChannelsLessThanOneException(osx, moduleIndex, channels);

            var fiberType = EFiberType.Unknown;
            var coreSize = ECoreSize.Unknown;

            if (info.Length == 3)
            {
                try
                {
                    // Whatever the converter throws is replaced by a device response exception
                    // that quotes the offending field and the whole reply.
                    fiberType = fiberTypeConverter.ToEnum(info[1]);
                }
                catch (Exception)
                {
                    ThrowInvalidFiberTypeException(osx, moduleIndex, info[1], moduleInfoResponse);
                }

                try
                {
                    // The core size text is everything before the last 'µ', so "62.5µm" is passed
                    // on as "62.5". A field with no 'µ' makes LastIndexOf return -1, Substring
                    // then throws, and the catch reports an invalid core size.
                    coreSize = coreSizeConverter.ToEnum(info[2].Substring(0, info[2].LastIndexOf('µ')));
                }
                catch (Exception)
                {
                    ThrowInvalidCoreSizeException(osx, moduleIndex, info[2], moduleInfoResponse);
                }
            }
            
            // OSX modules always get the Optomechnical switch type, whatever the reply contains.
            return new SwitchModule(osx, ESwitchModuleType.Optomechnical, moduleIndex, commonChannels, channels, 
                new FiberInformation(fiberType, coreSize), connection, catalogProvider);
        }

        #endregion

        #region Shared

        #region Switching

        /// <summary>
        /// Expects exactly four fields after the module type, in this order: common-channel count,
        /// channel count, fiber type and core size. Checks run in that order and stop at the first
        /// bad field, so a reply with both a bad count and a bad fiber type reports only the count.
        /// </summary>
        public ISwitchModule CreateXCSSwitchModule(IModuleController moduleController, int moduleIndex, string moduleInfoResponse, IConnection connection)
        {
            var info = moduleInfoResponse.Split(',');
            
            var fiberType = EFiberType.Unknown;
            var coreSize = ECoreSize.Unknown;

            (ESwitchModuleType moduleType, var infoWithoutModuleType) = GetModuleParams(info, switchModuleTypeConverter);
            if (infoWithoutModuleType.Length != 4)
                ThrowIncorrectResponseFormatException(moduleController, moduleIndex, moduleInfoResponse, false);

            // A failed parse leaves commonChannels at 0, but the helper throws before that value
            // could be used.
            if (!int.TryParse(infoWithoutModuleType[0], out var commonChannels))
                ThrowInvalidCommonChannelResponseException(moduleController, moduleIndex, infoWithoutModuleType[0], moduleInfoResponse);

            if (commonChannels < 1)
                ThrowCommonChannelsLessThanOneException(moduleController, moduleIndex, commonChannels);

            if (!int.TryParse(infoWithoutModuleType[1], out var channels))
                ThrowInvalidChannelResponseException(moduleController, moduleIndex, infoWithoutModuleType[1], moduleInfoResponse);

            if (channels < 1)
                ThrowChannelsLessThanOneException(moduleController, moduleIndex, channels);

            try
            {
                fiberType = fiberTypeConverter.ToEnum(infoWithoutModuleType[2]);
            }
            catch (Exception)
            {
                ThrowInvalidFiberTypeException(moduleController, moduleIndex, infoWithoutModuleType[2], moduleInfoResponse);
            }

            try
            {
                // The same 'µ' cut as the OSX builder: "9µm" becomes "9".
                coreSize = coreSizeConverter.ToEnum(infoWithoutModuleType[3].Substring(0, infoWithoutModuleType[3].LastIndexOf('µ')));
            }
            catch (Exception)
            {
                ThrowInvalidCoreSizeException(moduleController, moduleIndex, infoWithoutModuleType[3], moduleInfoResponse);
            }
            
            // Unlike the OSX path, the switch type here is the one GetModuleParams read from the
            // reply.
            return new SwitchModule(moduleController, moduleType, moduleIndex, commonChannels, channels, 
                new FiberInformation(fiberType, coreSize), connection, catalogProvider);
        }

        #endregion

        #region Polarization

        /// <summary>
        /// Accepts only a reply with a single comma-separated field. When the call comes from
        /// CreateModule, that field is the kind word, so any extra field is a format error. Nothing
        /// from the reply is passed to the module.
        /// </summary>
        private IPolarizationControllerModule CreateXCSPolarizationControllerModule(IModuleController moduleController,
            int moduleIndex, string moduleInfoResponse, IConnection connection)
        {
            var info = moduleInfoResponse.Split(',');
            if(info.Length != 1)
                ThrowIncorrectResponseFormatException(moduleController, moduleIndex, moduleInfoResponse, false);

            return new PolarizationControllerModule(moduleController, moduleIndex, connection, catalogProvider);
        }

        #endregion

        #region Attenuation

        /// <summary>
        /// Needs exactly two fields and reads only the second, the maximum variable attenuation;
        /// the first field is not parsed. Fiber information is always Unknown, and the
        /// fixed-attenuation limits are the constants below.
        /// </summary>
        public IAttenuatorModule CreateOVAModule(IOVA ova, int moduleIndex, string moduleInfoResponse, IConnection connection)
        {
            // These limits are not read from the reply. The XCS attenuator builder uses the same
            // 1700 maximum but picks its minimum by fiber type.
            const int minimumFixedAttenuation = 750;
            const int maximumFixedAttenuation = 1700;
            const double minimumVariableAttenuationDB = 60d;

            var info = moduleInfoResponse.Split(',');

            if (info.Length != 2)
                ThrowIncorrectResponseFormatException(ova, moduleIndex, moduleInfoResponse, false);

            // Removes the dB unit together with the closing quote, then parses with the invariant
            // culture so a dot is always the decimal separator. For example, 65.5dB followed by a
            // quote becomes "65.5" and then 65.5. A field ending in dB with no quote after it
            // keeps the unit and fails to parse.
            var variableAttenuation = info[1].Replace("dB\"", string.Empty);
            if(!double.TryParse(variableAttenuation, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var maximumVariableAttenuation))
                ThrowInvalidMaximumAttenuationException(ova, moduleIndex, variableAttenuation, moduleInfoResponse);

            // Exactly 60 passes; 59.9 is rejected.
            if (maximumVariableAttenuation < minimumVariableAttenuationDB)
                ThrowMaximumAttenuationTooSmallException(ova, moduleIndex, maximumVariableAttenuation);

            return new AttenuatorModule(ova, EAttenuatorModuleType.Optomechanical, moduleIndex, maximumVariableAttenuation,
                minimumFixedAttenuation, maximumFixedAttenuation, new FiberInformation(EFiberType.Unknown, ECoreSize.Unknown), connection, catalogProvider);
        }

        /// <summary>
        /// Expects three fields after the module type: fiber type, core size and maximum variable
        /// attenuation. The minimum fixed attenuation depends on the parsed fiber type, while the
        /// maximum is fixed at 1700.
        /// </summary>
        public IAttenuatorModule CreateXCSAttenuatorModule(IModuleController moduleController, int moduleIndex,
            string moduleInfoResponse, IConnection connection)
        {
            var info = moduleInfoResponse.Split(',');
            var fiberType = EFiberType.Unknown;
            var coreSize = ECoreSize.Unknown;
            // Left unassigned here; the switch below assigns it on every path, including the
            // default.
            int minimumFixedAttenuation;
            const int maximumFixedAttenuation = 1700;

            (EAttenuatorModuleType moduleType, var infoWithoutModuleType) = GetModuleParams(info, attenuatorModuleTypeConverter);
            if(infoWithoutModuleType.Length != 3)
                ThrowIncorrectResponseFormatException(moduleController, moduleIndex, moduleInfoResponse, false);

            try
            {
                fiberType = fiberTypeConverter.ToEnum(infoWithoutModuleType[0]);
            }
            catch (Exception)
            {
                ThrowInvalidFiberTypeException(moduleController, moduleIndex, infoWithoutModuleType[0], moduleInfoResponse);
            }

            // SingleMode gives 1200. Multimode and any other value, including Unknown if the
            // converter returns it, give 750. The fiber type therefore has to be parsed before
            // this switch runs.
            switch (fiberType)
            {
                case EFiberType.SingleMode:
                    minimumFixedAttenuation = 1200;
                    break;
                case EFiberType.Multimode:
                default:
                    minimumFixedAttenuation = 750;
                    break;
            }

            try
            {
                coreSize = coreSizeConverter.ToEnum(infoWithoutModuleType[1].Substring(0, infoWithoutModuleType[1].LastIndexOf('µ')));
            }
            catch (Exception)
            {
                ThrowInvalidCoreSizeException(moduleController, moduleIndex, infoWithoutModuleType[1], moduleInfoResponse);
            }

            const double minimumVariableAttenuationDB = 60d;
            // Uses the same unit stripping, invariant-culture parse and 60 dB floor as
            // CreateOVAModule.
            var variableAttenuation = infoWithoutModuleType[2].Replace("dB\"", string.Empty);
            if (!double.TryParse(variableAttenuation, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var maximumVariableAttenuation))
                ThrowInvalidMaximumAttenuationException(moduleController, moduleIndex, variableAttenuation, moduleInfoResponse);

            if (maximumVariableAttenuation < minimumVariableAttenuationDB)
                ThrowMaximumAttenuationTooSmallException(moduleController, moduleIndex, maximumVariableAttenuation);

            return new AttenuatorModule(moduleController, moduleType, moduleIndex, maximumVariableAttenuation,
                minimumFixedAttenuation, maximumFixedAttenuation, new FiberInformation(fiberType, coreSize), connection, catalogProvider);
        }

        #endregion

        #region Source

        /// <summary>
        /// Reads the fields after the module type as repeating triples of wavelength, fiber type
        /// and core size, one triple per source. It collects a DiscreteSourceSubModuleInformation
        /// for each triple, in reply order.
        /// </summary>
        public ISourceModule CreateXCSSourceModule(IModuleController moduleController, int moduleIndex, string moduleInfoResponse,
            IConnection connection)
        {
            var info = moduleInfoResponse.Split(',');
            // A 1-based source number, used only in error messages so that a failure names which
            // triple was bad.
            var sourceIndex = 1;
            var subModuleInformations = new List<ISourceSubModuleInformation>();
            var fiberType = EFiberType.Unknown;
            var coreSize = ECoreSize.Unknown;

            (ESourceModuleType moduleType, var infoWithoutModuleType) = GetModuleParams(info, sourceModuleTypeConverter);
            // The field count from GetModuleParams must be a multiple of three, and the raw reply
            // must have more than one field. With the fields 1310, SM, 9µm, 1550, SM, 9µm the loop
            // runs twice, for sources 1 and 2.
            if (infoWithoutModuleType.Length % 3 != 0 || info.Length == 1)
                ThrowIncorrectResponseFormatException(moduleController, moduleIndex, moduleInfoResponse, false);

            for (var i = 0; i < infoWithoutModuleType.Length; i += 3)
            {
                // The wavelength must be an integer; a decimal value fails here.
                if (!int.TryParse(infoWithoutModuleType[i], out var wavelength))
                    ThrowInvalidWavelengthException(moduleController, moduleIndex, sourceIndex, infoWithoutModuleType[i], moduleInfoResponse);

                // fiberType and coreSize are shared across iterations, but each is either
                // overwritten or the method throws, so no value carries over from the previous
                // source.
                try
                {
                    fiberType = fiberTypeConverter.ToEnum(infoWithoutModuleType[i + 1]);
                }
                catch (Exception)
                {
                    ThrowInvalidFiberTypeException(moduleController, moduleIndex, infoWithoutModuleType[i + 1], moduleInfoResponse, sourceIndex);
                }

                try
                {
                    coreSize = coreSizeConverter.ToEnum(infoWithoutModuleType[i + 2].Substring(0, infoWithoutModuleType[i + 2].LastIndexOf('µ')));
                }
                catch (Exception)
                {
                    ThrowInvalidCoreSizeException(moduleController, moduleIndex, infoWithoutModuleType[i + 2], moduleInfoResponse, sourceIndex);
                }

                // The list follows the reply order, so source 1 is the first entry.
                subModuleInformations.Add(new DiscreteSourceSubModuleInformation(wavelength, new FiberInformation(fiberType, coreSize)));
                sourceIndex += 1;
            }

            // ELSFP modules get the case-temperature variant, and every other type gets a plain
            // SourceModule. Both receive this factory as their last argument.
            if (moduleType == ESourceModuleType.ELSFP)
            {
                return new SourceModuleWithCaseTemperature(moduleController, moduleType, moduleIndex, subModuleInformations, connection, catalogProvider, this);
            }

            return new SourceModule(moduleController, moduleType, moduleIndex, subModuleInformations, connection, catalogProvider, this);
        }

        /// <summary>
        /// Builds one sub-module from the information the source builder stored. Only discrete
        /// information is supported; any other kind of ISourceSubModuleInformation reaches the
        /// NotImplementedException.
        /// </summary>
        public ISourceSubModule CreateSourceSubModule(IDevice parentDevice, ISourceModule parentModule, int index,
            ISourceSubModuleInformation subModuleInformation, IConnection connection)
        {
            if (subModuleInformation is DiscreteSourceSubModuleInformation discreteInformation)
            {
                // ELSFP and HighPower parents get temperature-controlled sub-modules, and other
                // source types get a plain DiscreteSourceSubModule. The choice depends on the
                // parent's Type, not on the sub-module information.
                if (parentModule.Type == ESourceModuleType.ELSFP || parentModule.Type == ESourceModuleType.HighPower)
                {
                    return new SourceSubModuleWithTemperatureControl(parentDevice, parentModule, index, 
                        discreteInformation.Wavelength, discreteInformation.Fiber, connection, catalogProvider);
                }

                return new DiscreteSourceSubModule(parentDevice, parentModule, index, discreteInformation.Wavelength, 
                    discreteInformation.Fiber, connection, catalogProvider);
            }

            throw new NotImplementedException("The source sub module has not been implemented.");
        }

        #endregion

        #region Power

        /// <summary>
        /// Reads the module type with no converter passed and handles only OPM. The fields returned
        /// with the type are joined back with commas and parsed again by CreateOPMModule. Any other
        /// type throws NotImplementedException naming the second field of the reply.
        /// </summary>
        public IPowerMeterModule CreateXCSPowerMeterModule(IModuleController moduleController,
            int moduleIndex, string moduleInfoResponse, IConnection connection, bool useDetectorTerminology)
        {
            var info = moduleInfoResponse.Split(',');
            (EPowerMeterModuleType moduleType, var infoWithoutModuleType) = GetModuleParams<EPowerMeterModuleType>(info, null);

            if(moduleType == EPowerMeterModuleType.OPM)
                return CreateOPMModule(moduleController, moduleIndex, string.Join(",", infoWithoutModuleType), 
                    connection, useDetectorTerminology, moduleType);

            throw new NotImplementedException("Module creating has not been implemented for the input module type: "
                                              + info[1]);
        }

        /// <summary>
        /// Needs exactly six fields but reads only the fifth and sixth, as minimum and maximum
        /// wavelength; the first four are not parsed here. useDetectorTerminology changes the
        /// wording of error messages and is passed on to the module.
        /// </summary>
        public IOPMModule CreateOPMModule(IModuleController moduleController,
            int moduleIndex, string moduleInfoResponse, IConnection connection, bool useDetectorTerminology,
            EPowerMeterModuleType moduleType = EPowerMeterModuleType.OPM)
        {
            // The averaging-time limits (ms) and logging-point limits are fixed here and are not
            // read from the reply.
            const int minimumAveragingTime = 1;
            const int maximumAveragingTime = 128000;
            const int minimumNumberOfLoggingPoints = 1;
            const int maximumNumberOfLoggingPoints = 128000;

            var info = moduleInfoResponse.Split(',');
            if (info.Length != 6)
                ThrowIncorrectResponseFormatException(moduleController, moduleIndex, moduleInfoResponse, useDetectorTerminology);

            // The minimum is fully checked before the maximum is parsed, so a bad minimum is
            // reported even when the maximum is also bad.
            if (!int.TryParse(info[4], out var minimumWavelength))
                ThrowInvalidMinimumWavelengthException(moduleController, moduleIndex, info[4], moduleInfoResponse, useDetectorTerminology);

            // The minimum must be at least 1 and the maximum at least the minimum, so equal values
            // pass. For example, 1260 and 1260 is accepted, while 1260 and 1200 fails at the last
            // check.
            if (minimumWavelength < 1)
                ThrowMinimumWavelengthLessThanOneException(moduleController, moduleIndex, minimumWavelength, useDetectorTerminology);

            if (!int.TryParse(info[5], out var maximumWavelength))
                ThrowInvalidMaximumWavelengthException(moduleController, moduleIndex, info[5], moduleInfoResponse, useDetectorTerminology);

            if (maximumWavelength < minimumWavelength)
                ThrowMaximumWavelengthLessThanMinimumWavelengthException(moduleController, moduleIndex, minimumWavelength, maximumWavelength, useDetectorTerminology);

            return new OPMModule(moduleController, moduleType, moduleIndex, minimumWavelength, maximumWavelength, 
                minimumAveragingTime, maximumAveragingTime, minimumNumberOfLoggingPoints, 
                maximumNumberOfLoggingPoints, connection, useDetectorTerminology, catalogProvider);
        }
        #endregion

        #endregion

        #region Common Methods

        /// <summary>
        /// Each Throw helper below always throws UnexpectedDeviceResponseException with a message
        /// from the current catalog, formatted with the device name, module index and offending
        /// values. They return void, so the compiler does not treat them as ending the caller. Even
        /// so, code after a call never runs with a failed parse's default value.
        /// </summary>
        private void ThrowIncorrectResponseFormatException(IDevice device, int moduleIndex, string moduleInfoResponse, bool useDetectorTerminology)
        {
            // Detector wording applies only to OPM replies that arrive through the SENSE path;
            // every other builder passes false.
            if(useDetectorTerminology)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to detector information query for detector {1}. " +
                            "Response does not have the correct format. Received: {2}.",
                        device.Name, moduleIndex, moduleInfoResponse));
            
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Response does not have the correct format. Received: {2}.",
                    device.Name, moduleIndex, moduleInfoResponse));
        }

        private void ThrowInvalidFiberTypeException(IDevice device, int moduleIndex, string fiberTypeResponse,
            string moduleInfoResponse, int? sourceIndex = null)
        {
            // A non-null sourceIndex selects the wording that names a source inside a source
            // module, used by the source builder's loop; other builders leave it null.
            if(sourceIndex != null)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module information query for module {1} source {2}. " + 
                            "Fiber type response does not correspond to a fiber type. Expected: SM or MM. " + 
                            "Received: {3}. Full Response: {4}.",
                        device.Name, moduleIndex, sourceIndex, fiberTypeResponse, moduleInfoResponse));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Fiber type response does not correspond to a fiber type. Expected: SM or MM. " +
                        "Received: {2}. Full Response: {3}.",
                    device.Name, moduleIndex, fiberTypeResponse, moduleInfoResponse));
        }

        private void ThrowInvalidCoreSizeException(IDevice device, int moduleIndex, string coreSizeResponse,
            string moduleInfoResponse, int? sourceIndex = null)
        {
            // Uses the same source-index choice as the fiber type helper.
            if (sourceIndex != null)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                            "Unexpected {0} response to module information query for module {1} source {2}. " + 
                            "Core size response does not correspond to a core size. " + 
                            "Expected: 9µm, 50µm, 62.5µm, or 100µm. Received: {3}. Full Response: {4}.",
                        device.Name, moduleIndex, sourceIndex, coreSizeResponse, moduleInfoResponse));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Core size response does not correspond to a core size. " + 
                        "Expected: 9µm, 50µm, 62.5µm, or 100µm. Received: {2}. Full Response: {3}.",
                    device.Name, moduleIndex, coreSizeResponse, moduleInfoResponse));
        }

        private void ThrowInvalidCommonChannelResponseException(IDevice device, int moduleIndex, string commonChannelsResponse, string moduleInfoResponse)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                            "Common channel response is not a valid number. Received: {2}. Full response: {3}.",
                    device.Name, moduleIndex, commonChannelsResponse, moduleInfoResponse));
        }

        private void ThrowCommonChannelsLessThanOneException(IDevice device, int moduleIndex, int numberOfCommons)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Number of common channels cannot be less than 1. Received: {2}.",
                    device.Name, moduleIndex, numberOfCommons));
        }

        /// <summary>
        /// This overload reports a bad channel count found inside the information reply, and quotes
        /// that full reply.
        /// </summary>
        private void ThrowInvalidChannelResponseException(IDevice device, int moduleIndex, string channelsResponse, string moduleInfoResponse)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to module information query for module {1}. " +
                        "Channel response is not a valid number. Received: {2}. Full response: {3}.",
                    device.Name, moduleIndex, channelsResponse, moduleInfoResponse));
        }

        /// <summary>
        /// This overload has no full reply and reports a bad separate channels reply, as read by
        /// CreateOSXModule.
        /// </summary>
        private void ThrowInvalidChannelResponseException(IDevice device, int moduleIndex, string moduleChannelsResponse)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module channels query for module {1}. " +
                    "Channel response is not a valid number. Received: {2}.",
                    device.Name, moduleIndex, moduleChannelsResponse));
        }

        private void ThrowChannelsLessThanOneException(IDevice device, int moduleIndex, int numberOfChannels)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                    "Number of channels cannot be less than 1. Received: {2}.",
                    device.Name, moduleIndex, numberOfChannels));
        }

        private void ThrowInvalidMaximumAttenuationException(IDevice device, int moduleIndex, string maximumAttenuationResponse, string moduleInfoResponse)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Maximum attenuation response is not a valid number. Received: {2}. Full response: {3}.",
                    device.Name, moduleIndex, maximumAttenuationResponse, moduleInfoResponse));
        }

        /// <summary>
        /// The 60 in the text matches the minimumVariableAttenuationDB constant in both attenuator
        /// builders, so the two have to change together.
        /// </summary>
        private void ThrowMaximumAttenuationTooSmallException(IDevice device, int moduleIndex, double maximumAttenuation)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                    "Maximum attenuation cannot be less than 60dB. Received: {2}.",
                    device.Name, moduleIndex, maximumAttenuation));
        }

        /// <summary>
        /// Always names the source, since wavelengths are only parsed per source.
        /// </summary>
        private void ThrowInvalidWavelengthException(IDevice device, int moduleIndex, int sourceIndex, string wavelengthResponse,
    string moduleInfoResponse)
        {
            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to module information query for module {1} source {2}. " + 
                            "Wavelength response is not a valid number. Received: {3}. Full response: {4}.",
                        device.Name, moduleIndex, sourceIndex, wavelengthResponse, moduleInfoResponse));
        }

        private void ThrowInvalidMinimumWavelengthException(IDevice device, int moduleIndex, string minimumWavelengthResponse,
            string moduleInfoResponse, bool useDetectorTerminology)
        {
            if (useDetectorTerminology)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to detector information query for detector {1}. " +
                            "Minimum wavelength response is not a valid number. Received: {2}. Full response: {3}.",
                        device.Name, moduleIndex, minimumWavelengthResponse, moduleInfoResponse));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Minimum wavelength response is not a valid number. Received: {2}. Full response: {3}.",
                    device.Name, moduleIndex, minimumWavelengthResponse, moduleInfoResponse));
        }

        private void ThrowMinimumWavelengthLessThanOneException(IDevice device, int moduleIndex, int minimumWavelength, bool useDetectorTerminology)
        {
            if (useDetectorTerminology)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to detector information query for detector {1}. " +
                        "Minimum wavelength cannot be less than 1. Received: {2}.",
                        device.Name, moduleIndex, minimumWavelength));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Minimum wavelength cannot be less than 1. Received: {2}.",
                    device.Name, moduleIndex, minimumWavelength));
        }

        private void ThrowInvalidMaximumWavelengthException(IDevice device, int moduleIndex, string maximumWavelengthResponse,
            string moduleInfoResponse, bool useDetectorTerminology)
        {
            if (useDetectorTerminology)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to detector information query for detector {1}. " +
                            "Maximum wavelength response is not a valid number. Received: {2}. Full response: {3}.",
                        device.Name, moduleIndex, maximumWavelengthResponse, moduleInfoResponse));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Maximum wavelength response is not a valid number. Received: {2}. Full response: {3}.",
                    device.Name, moduleIndex, maximumWavelengthResponse, moduleInfoResponse));
        }

        /// <summary>
        /// The received maximum fills {2} and the minimum fills {3}, the reverse of the parameter
        /// order.
        /// </summary>
        private void ThrowMaximumWavelengthLessThanMinimumWavelengthException(IDevice device, int moduleIndex, int minimumWavelength, 
            int maximumWavelength, bool useDetectorTerminology)
        {
            if (useDetectorTerminology)
                throw new UnexpectedDeviceResponseException(device,
                    catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to detector information query for detector {1}. " +
                            "Maximum wavelength cannot be less than minimum wavelength. Received: {2}. " +
                            "Minimum wavelength: {3}.",
                        device.Name, moduleIndex, maximumWavelength, minimumWavelength));

            throw new UnexpectedDeviceResponseException(device,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module information query for module {1}. " +
                        "Maximum wavelength cannot be less than minimum wavelength. Received: {2}. " +
                        "Minimum wavelength: {3}.",
                    device.Name, moduleIndex, maximumWavelength, minimumWavelength));
        }

        #endregion
    }
}
