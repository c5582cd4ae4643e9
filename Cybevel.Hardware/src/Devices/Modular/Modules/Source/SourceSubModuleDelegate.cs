/*
 * Drives one laser channel of a modular source instrument by sending SCPI-style text commands over
 * the connection and turning each reply into a typed value or an exception. Every public method
 * first has the exception delegate reject use of an uninitialized device, then sends one combined
 * query through QueryOrThrowDeviceTimeoutExceptionAsync together with a localized timeout message.
 * Commands are addressed by the parent module's Index and the channel's Index, so module 2 channel
 * 1 is read with ":SOURce2:POWer1?". Setters send the new value, then "*OPC", then a read-back
 * query, all on one line, and check the reply. Replies that are malformed or unexpected become
 * UnexpectedDeviceResponseException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Nito.AsyncEx;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source
{
    [GenerateSyncMethods]
    internal partial class SourceSubModuleDelegate
    {
        /// <summary>
        /// Passed to every query and exception so that timeouts and bad replies are tied to this
        /// instrument, and its Name fills in the messages.
        /// </summary>
        private readonly IModuleController parentDevice;
        private readonly ISourceModule parentModule;
        /// <summary>
        /// The channel this delegate acts for; only its Index is read, each time a command string
        /// is built.
        /// </summary>
        private readonly ISourceSubModule submodule;
        private readonly IConnection connection;
        private readonly ICatalogProvider catalogProvider;
        /// <summary>
        /// Maps between ESourceState and the device's text form; ToEnum parses replies and ToString
        /// gives the exact text the enable and disable read-backs must match.
        /// </summary>
        private readonly SourceStateConverter sourceStateConverter;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Inclusive bounds for SetAbsolutePowerAsync, fixed for the life of the instance.
        /// </summary>
        private readonly double powerLowerLimit;
        private readonly double powerUpperLimit;

        /// <summary>
        /// Stores the collaborators and validates the limits. Equal limits are rejected as well as
        /// reversed ones, so 20 and 20 throws just as 24.5 and 20 does, and the accepted range is
        /// never empty or a single point. The limits are only stored once the check passes.
        /// </summary>
        public SourceSubModuleDelegate(IModuleController parentDevice,
            ISourceModule parentModule,
            ISourceSubModule submodule,
            double absolutePowerLowerLimit,
            double absolutePowerUpperLimit,
            DeviceExceptionDelegate deviceExceptionDelegate,
            IConnection connection,
            ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.parentModule = parentModule;
            this.submodule = submodule;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = deviceExceptionDelegate;
            this.sourceStateConverter = new SourceStateConverter();

            if (absolutePowerLowerLimit >= absolutePowerUpperLimit)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Absolute power lower limit must be less than absolute power upper limit."));
            }
            this.powerLowerLimit = absolutePowerLowerLimit;
            this.powerUpperLimit = absolutePowerUpperLimit;
        }

        /// <summary>
        /// Queries the channel's STATE node and converts the reply with the converter. A reply the
        /// converter rejects with ArgumentException is rethrown as
        /// UnexpectedDeviceResponseException, which carries the raw text so the bad value can be
        /// seen.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<ESourceState> GetSourceStateAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string sourceStateManualValue = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":Source" + parentModule.Index + ":STATE" + submodule.Index + "?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} laser {2} state.", parentDevice.Name, parentModule.Index, submodule.Index), cancellationToken);
            try
            {
                return this.sourceStateConverter.ToEnum(sourceStateManualValue);
            }
            catch (ArgumentException)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} laser {2} state query. Expected: 0 or 1. Received: {3}", parentDevice.Name, parentModule.Index, submodule.Index, sourceStateManualValue));
            }
        }

        /// <summary>
        /// Reads the channel's power from the same POWer node that SetSourcePowerAsync writes. A
        /// null reply and an unparsable reply raise separate exceptions, so the message says which
        /// case happened.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetSourcePowerAsync(CancellationToken cancellationToken)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string manualPowerLevel = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":SOURce" + parentModule.Index + ":POWer" + submodule.Index + "?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module power.", parentDevice.Name), cancellationToken);
            if (manualPowerLevel == null)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} response waiting for module power from source {2}. Response is null.", parentDevice.Name, parentModule.Index, submodule.Index));
            }

            // NumberStyles.Float with the invariant culture accepts "50.5" or "5.0E+01" (giving
            // 50) whatever the thread's culture is, and rejects thousands separators and "50,5".
            if (!double.TryParse(manualPowerLevel, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double manualPower))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} response waiting for module power from source {2}. Received: {3}.", parentDevice.Name, parentModule.Index, submodule.Index, manualPowerLevel));
            }
            return manualPower;
        }

        /// <summary>
        /// The percentage is checked before any I/O, so -1 or 100.5 throws
        /// ArgumentOutOfRangeException and never reaches the device; 0 and 100 themselves are
        /// accepted.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetSourcePowerAsync(double power, CancellationToken cancellationToken)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            if (power < 0.0 || power > 100.0)
            {
                throw new ArgumentOutOfRangeException("power", power, catalogProvider.CurrentCatalog.GetString("Power must be between 0 and 100%."));
            }

            // One line sets the power, waits on *OPC, then reads the power back. The readback
            // therefore reflects the completed set and not the value from before it. For example,
            // module 2 channel 1 at 50 gives ":SOURce2:POWer1 50;*OPC;:SOURce2:POWer1?". The value
            // is written with the invariant culture: SCPI numbers use '.' whatever the culture.
            string manualPowerLevel = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":SOURce" + parentModule.Index + ":POWer" + submodule.Index + " " + power.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";*OPC;:SOURce" + parentModule.Index + ":POWer" + submodule.Index + "?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module power.", parentDevice.Name), cancellationToken);

            // The read-back must parse and must equal the requested value exactly. With power 50,
            // a reply of "50" or "5.0E+01" passes, while "49.9" raises an exception that reports
            // both values.
            if (!double.TryParse(manualPowerLevel, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double actualManualPowerLevel))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} while setting source power on source {2}. Expected: {3}. Received: {4}.", parentDevice.Name, parentModule.Index, submodule.Index, power, manualPowerLevel));
            }
            else if (actualManualPowerLevel != power)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} response while setting source power on source {2}. Expected: {3}. Received: {4}.", parentDevice.Name, parentModule.Index, submodule.Index, power, actualManualPowerLevel));
            }
        }

        /// <summary>
        /// Works like GetSourcePowerAsync, with the same null and parse handling, but on the
        /// ABSolute node. The parsed value is returned as it is and is not compared with the
        /// constructor limits.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetAbsolutePowerAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string manualPowerLevel = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":SOURce" + parentModule.Index + ":POWer" + submodule.Index + ":ABSolute?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving absolute power from channel {1}.", parentDevice.Name, submodule.Index), cancellationToken);
            if (manualPowerLevel == null)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} response waiting for absolute power from channel {2}. Response is null.", parentDevice.Name, parentModule.Index, submodule.Index));
            }

            if (!double.TryParse(manualPowerLevel, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double manualPower))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} response waiting for absolute power from channel {2}. Received: {3}.", parentDevice.Name, parentModule.Index, submodule.Index, manualPowerLevel));
            }
            return manualPower;
        }

        /// <summary>
        /// The bounds are inclusive. With limits 20.0 and 24.5, both 20.0 and 24.5 are sent, while
        /// 24.6 or 19.9 throws before any command goes out.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetAbsolutePowerAsync(double power, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Absolute power is checked against the limits given to the constructor.
            if (power < powerLowerLimit || power > powerUpperLimit)
            {
                throw new ArgumentOutOfRangeException("power", power, catalogProvider.CurrentCatalog.GetString("Power must be between {0} and {1}.", powerLowerLimit, powerUpperLimit));
            }

            // This uses the same set, *OPC and read-back sequence as relative power, but against
            // the ABSolute node, and writes the value with the invariant culture too.
            string manualPowerLevel = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":SOURce" + parentModule.Index + ":POWer" + submodule.Index + ":ABSolute " + power.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";*OPC;:SOURce" + parentModule.Index + ":POWer" + submodule.Index + ":ABSolute?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module power.", parentDevice.Name), cancellationToken);

            // Only the reply's format is checked here; its value is never compared with the
            // requested power.
            if (!double.TryParse(manualPowerLevel, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double actualManualPowerLevel))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} while setting absolute power for channel {2}. Expected: {3}. Received: {4}.", parentDevice.Name, parentModule.Index, submodule.Index, power, manualPowerLevel));
            }
        }

        /// <summary>
        /// Sends Disable with the channel index as a parameter rather than as a suffix, waits on
        /// *OPC twice, then queries STATE. The reply is not parsed through ToEnum as in
        /// GetSourceStateAsync; it must equal the converter's text for Off exactly, as a string.
        /// </summary>
        [GenerateSyncMethod]
        public async Task TurnOffSourceAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Computed before the query so it can be both compared with the reply and shown as the
            // expected value in the error.
            string sourceStateCommandValue = sourceStateConverter.ToString(ESourceState.Off);
            string sourceStateManualValue = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":Source" + parentModule.Index + ":Disable " + submodule.Index + ";*OPC;*OPC;:Source" + parentModule.Index + ":STATE" + submodule.Index + "?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning off module {1} laser {2}.", parentDevice.Name, parentModule.Index, submodule.Index), cancellationToken);
            if (sourceStateManualValue != sourceStateCommandValue)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off module {1} laser {2}. Expected: {3}. Received: {4}.", parentDevice.Name, parentModule.Index, submodule.Index, sourceStateCommandValue, sourceStateManualValue));
            }
        }

        /// <summary>
        /// Mirrors TurnOffSourceAsync, with Enable and a single *OPC before the STATE read-back.
        /// Any reply other than the converter's exact text for On raises
        /// UnexpectedDeviceResponseException.
        /// </summary>
        [GenerateSyncMethod]
        public async Task TurnOnSourceAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string sourceStateCommandValue = sourceStateConverter.ToString(ESourceState.On);
            string sourceStateManualValue = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":Source" + parentModule.Index + ":Enable " + submodule.Index + ";*OPC;:Source" + parentModule.Index + ":STATE" + submodule.Index + "?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning on module {1} laser {2}.", parentDevice.Name, parentModule.Index, submodule.Index), cancellationToken);
            if (sourceStateManualValue != sourceStateCommandValue)
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on module {1} laser {2}. Expected: {3}. Received: {4}.", parentDevice.Name, parentModule.Index, submodule.Index, sourceStateCommandValue, sourceStateManualValue));
            }
        }
    }
}
