/*
 * Represents one temperature-controlled laser channel of a source module and implements
 * IDiscreteSourceSubModule. State, power and on/off operations are forwarded to a
 * SourceSubModuleDelegate built in the constructor. Temperature reads are done here directly, with
 * the same query-then-parse pattern over the shared connection. Property getters and operations
 * check, before doing anything, that the parent device is initialized. Each operation is offered
 * both as an async method and as a synchronous Old API method.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source
{
    [GenerateSyncMethods]
    public class SourceSubModuleWithTemperatureControl : IDiscreteSourceSubModule
    {
        /// <summary>
        /// The device every query and exception is reported against. The constructor also casts it
        /// to IModuleController for the delegate.
        /// </summary>
        private readonly IDevice parentDevice;
        private readonly ISourceModule parentModule;
        private int index;
        private readonly IConnection connection;
        private readonly SourceStateConverter sourceStateConverter;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly ICatalogProvider catalogProvider;
        private readonly SourceSubModuleDelegate sourceSubModuleDelegate;
        /// <summary>
        /// Backing fields for the read-only properties; nothing but the constructor assigns them.
        /// </summary>
        private FiberInformation fiber;
        private int wavelength;

        /// <summary>
        /// The cast to IModuleController throws InvalidCastException if parentDevice does not
        /// implement it, so this type can only be built under a module controller.
        /// </summary>
        internal SourceSubModuleWithTemperatureControl(IDevice parentDevice,
            ISourceModule parentModule,
            int index,
            int wavelength,
            FiberInformation fiber,
            IConnection connection,
            ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.parentModule = parentModule;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            // One instance is created here and handed to the delegate, so this class and the
            // delegate both check the initialization of the same parent device.
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            this.Index = index;
            this.Wavelength = wavelength;
            this.Fiber = fiber;
            this.sourceStateConverter = new SourceStateConverter();
            // The delegate receives this object as its channel, so every command it builds reads
            // Index through the checked getter below. The numbers 20.0 and 24.5 become the
            // inclusive range SetAbsolutePowerAsync accepts; the delegate's constructor requires
            // the first to be below the second.
            sourceSubModuleDelegate = new SourceSubModuleDelegate((IModuleController)parentDevice, parentModule, this, 20.0, 24.5, deviceExceptionDelegate, connection, catalogProvider);
        }

        /// <summary>
        /// The getter throws while the parent is uninitialized, so every command built from Index,
        /// here or in the delegate, fails at that point. The private setter has no check, which
        /// lets the constructor assign the value before initialization.
        /// </summary>
        public int Index
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return index;
            }
            private set
            {
                this.index = value;
            }
        }

        public int Wavelength
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return wavelength;
            }
            private set
            {
                this.wavelength = value;
            }
        }

        public FiberInformation Fiber
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return fiber;
            }
            private set
            {
                fiber = value;
            }
        }

        /// <summary>
        /// Each forwarding method adds no checks of its own; the delegate does the initialization
        /// check, the I/O and the reply validation.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<ESourceState> GetSourceStateAsync(CancellationToken cancellationToken = default)
        {
            return await sourceSubModuleDelegate.GetSourceStateAsync(cancellationToken);
        }

        /// <summary>
        /// The PowerLevel names here map to the delegate's SourcePower methods, which work on the
        /// relative 0 to 100 value.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetPowerLevelAsync(CancellationToken cancellationToken)
        {
            return await sourceSubModuleDelegate.GetSourcePowerAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SetPowerLevelAsync(double power, CancellationToken cancellationToken)
        {
            await sourceSubModuleDelegate.SetSourcePowerAsync(power, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> GetAbsolutePowerAsync(CancellationToken cancellationToken = default)
        {
            return await sourceSubModuleDelegate.GetAbsolutePowerAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SetAbsolutePowerAsync(double power, CancellationToken cancellationToken = default)
        {
            await sourceSubModuleDelegate.SetAbsolutePowerAsync(power, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task TurnOffSourceAsync(CancellationToken cancellationToken = default)
        {
            await sourceSubModuleDelegate.TurnOffSourceAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task TurnOnSourceAsync(CancellationToken cancellationToken = default)
        {
            await sourceSubModuleDelegate.TurnOnSourceAsync(cancellationToken);
        }

        /// <summary>
        /// Queries this channel's TEC node, so module 2 channel 1 gives
        /// ":SOURce2:TEC1:TEMPerature?", and parses the reply as an invariant-culture double.
        /// Unlike the delegate's power reads, there is no separate null check; a null reply fails
        /// TryParse and is reported as unparsable.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetTemperatureAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string command = ":SOURce" + parentModule.Index + ":TEC" + Index + ":TEMPerature?" + Environment.NewLine;
            string readTemperatureManualValue = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, command,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out getting temperature of module {1} channel {2}.", parentDevice.Name, parentModule.Index, Index), cancellationToken);

            if (!double.TryParse(readTemperatureManualValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double manualTemperature))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected response to module {0} response waiting for temperature from channel {1}. Received: {2}.", parentDevice.Name, Index, readTemperatureManualValue));
            }
            return manualTemperature;
        }

        #region Old API

        /// <summary>
        /// Synchronous counterparts of the async methods above, each calling the delegate's
        /// synchronous method of the matching name.
        /// </summary>
        public ESourceState GetSourceState()
        {
            return sourceSubModuleDelegate.GetSourceState();
        }

        public double GetPowerLevel()
        {
            return sourceSubModuleDelegate.GetSourcePower();
        }

        public void SetPowerLevel(double power)
        {
            sourceSubModuleDelegate.SetSourcePower(power);
        }

        public double GetAbsolutePower()
        {
            return sourceSubModuleDelegate.GetAbsolutePower();
        }

        public void SetAbsolutePower(double power)
        {
            sourceSubModuleDelegate.SetAbsolutePower(power);
        }

        public void TurnOffSource()
        {
            sourceSubModuleDelegate.TurnOffSource();
        }

        public void TurnOnSource()
        {
            sourceSubModuleDelegate.TurnOnSource();
        }

        /// <summary>
        /// Repeats GetTemperatureAsync with the synchronous query and no cancellation token, so any
        /// change to the command or the parsing has to be made in both.
        /// </summary>
        public double GetTemperature()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            string command = ":SOURce" + parentModule.Index + ":TEC" + Index + ":TEMPerature?" + Environment.NewLine;
            string readTemperatureManualValue = connection.QueryOrThrowDeviceTimeoutException(parentDevice, command,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out getting temperature of module {1} channel {2}.", parentDevice.Name, parentModule.Index, Index));

            if (!double.TryParse(readTemperatureManualValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double manualTemperature))
            {
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected response to module {0} response waiting for temperature from channel {1}. Received: {2}.", parentDevice.Name, Index, readTemperatureManualValue));
            }
            return manualTemperature;
        }

        #endregion
    }
}
