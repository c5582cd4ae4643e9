/*
 * Stands in for a polarization controller by keeping one polarization state and two waveplate
 * positions in memory and keeping them consistent with each other. Setting a state writes that
 * state's pair of positions from a fixed table. Setting a position looks the new pair up in the
 * same table to choose the state, or falls back to Unknown when no entry matches. Every call first
 * runs the DeviceExceptionDelegate checks and then pauses for 10 ms; the async methods can be
 * cancelled during that pause.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Hardware.Generators.Attributes;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// The state lives in three mutable fields, changed only by the set methods and only after
    /// their pause.
    /// </summary>
    [GenerateSyncMethods]
    internal class SimulatedPolarizationControllerDelegate :
        IPolarizationController
    {
        #region Fields

        private readonly IDevice parentDevice;
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Starts as Horizontal with positions 0 and 45, the pair the table assigns to Horizontal,
        /// so state and positions agree from construction.
        /// </summary>
        private EPolarizationState polarizationState;
        /// <summary>
        /// Waveplate index 0 reads and writes this field; any other index that passes the range
        /// check uses waveplate1Position.
        /// </summary>
        private double waveplate0Position;
        private double waveplate1Position;

        #endregion

        #region Constructors

        public SimulatedPolarizationControllerDelegate(IDevice parentDevice, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

            this.polarizationState = EPolarizationState.Horizontal;
            this.waveplate0Position = 0;
            this.waveplate1Position = 45;
        }
        #endregion
        #region Methods

        #region Public

        /// <summary>
        /// Returns the stored state after the pause; cancelling during the pause throws before
        /// anything is returned.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);

            return this.polarizationState;
        }

        /// <summary>
        /// The pause comes before any field is written, so a cancelled call leaves the state and
        /// both positions as they were.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetPolarizationStateAsync(
            EPolarizationState polarizationState,
            CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);

            await Task.Delay(10, cancellationToken);

            this.polarizationState = polarizationState;

            // Position pairs for each state; SetWaveplatePositionAsync reads this table in
            // reverse. A state not listed leaves both positions unchanged even though the state
            // field has already taken it.
            switch (polarizationState)
            {
                case EPolarizationState.Horizontal:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 45;
                    break;
                case EPolarizationState.Vertical:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 0;
                    break;
                case EPolarizationState.Positive45:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 22.5;
                    break;
                case EPolarizationState.Negative45:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = -22.5;
                    break;
                case EPolarizationState.RightHandCircular:
                    this.waveplate0Position = 45d;
                    this.waveplate1Position = 0;
                    break;
                case EPolarizationState.LeftHandCircular:
                    this.waveplate0Position = -45d;
                    this.waveplate1Position = 0;
                    break;
            }
        }

        [GenerateSyncMethod]
        public async Task<double> GetWaveplatePositionAsync(
            int waveplateIndex,
            CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The range check runs with no module index and with module wording hidden, as for a
            // device without modules.
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                default,
                true);

            await Task.Delay(10, cancellationToken);

            // Index 0 reads waveplate 0; every other index that passed the check reads waveplate
            // 1.
            if (waveplateIndex == 0)
            {
                return this.waveplate0Position;
            }

            return this.waveplate1Position;
        }

        [GenerateSyncMethod]
        public async Task SetWaveplatePositionAsync(
            int waveplateIndex,
            double position,
            CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                default,
                true);

            // The bounds are inclusive and checked before the pause, so a bad position throws at
            // once without touching state.
            if (position < -180 || position > 180)
            {
                throw new ArgumentException(
                    this.catalogProvider.CurrentCatalog.GetString(
                        "{0} waveplate {1} position out of range. Waveplate position must be between -180 and " +
                        "180. Waveplate position: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            await Task.Delay(10, cancellationToken);

            if (waveplateIndex == 0)
            {
                this.waveplate0Position = position;
            }
            else
            {
                this.waveplate1Position = position;
            }

            // Exact double equality is used, so only the exact table values match. Starting from
            // Horizontal (0, 45), setting waveplate 1 to 22.5 gives Positive45, while 22.4 gives
            // Unknown. From Vertical (0, 0), setting waveplate 0 to 45 gives RightHandCircular.
            if(this.waveplate0Position == 0 && this.waveplate1Position == 45)
            {
                this.polarizationState = EPolarizationState.Horizontal;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.Vertical;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == 22.5)
            {
                this.polarizationState = EPolarizationState.Positive45;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == -22.5)
            {
                this.polarizationState = EPolarizationState.Negative45;
            }
            else if (this.waveplate0Position == 45 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.RightHandCircular;
            }
            else if (this.waveplate0Position == -45 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.LeftHandCircular;
            }
            else
            {
                this.polarizationState = EPolarizationState.Unknown;
            }
        }

        /// <summary>
        /// Blocking twin: sleeps the calling thread for 10 ms and cannot be cancelled.
        /// </summary>
        public EPolarizationState GetPolarizationState()
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            Thread.Sleep(10);

            return this.polarizationState;
        }

        /// <summary>
        /// Uses the same table as the async setter; the two must change together or state and
        /// positions drift apart.
        /// </summary>
        public void SetPolarizationState(EPolarizationState polarizationState)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);

            Thread.Sleep(10);

            this.polarizationState = polarizationState;

            switch (polarizationState)
            {
                case EPolarizationState.Horizontal:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 45;
                    break;
                case EPolarizationState.Vertical:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 0;
                    break;
                case EPolarizationState.Positive45:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = 22.5;
                    break;
                case EPolarizationState.Negative45:
                    this.waveplate0Position = 0;
                    this.waveplate1Position = -22.5;
                    break;
                case EPolarizationState.RightHandCircular:
                    this.waveplate0Position = 45;
                    this.waveplate1Position = 0;
                    break;
                case EPolarizationState.LeftHandCircular:
                    this.waveplate0Position = -45;
                    this.waveplate1Position = 0;
                    break;
            }
        }

        /// <summary>
        /// Blocking twin of GetWaveplatePositionAsync, with the same index mapping.
        /// </summary>
        public double GetWaveplatePosition(int waveplateIndex)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                default,
                true);

            Thread.Sleep(10);

            if(waveplateIndex == 0)
            {
                return this.waveplate0Position;
            }

            return this.waveplate1Position;
        }

        /// <summary>
        /// Blocking twin of SetWaveplatePositionAsync. It has the same checks in the same order and
        /// derives the state from the same table.
        /// </summary>
        public void SetWaveplatePosition(int waveplateIndex, double position)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfWaveplateOutOfRange(
                waveplateIndex,
                default,
                true);

            if (position < -180 || position > 180)
            {
                throw new ArgumentException(
                    this.catalogProvider.CurrentCatalog.GetString(
                        "{0} waveplate {1} position out of range. Waveplate position must be between -180 and " +
                        "180. Waveplate position: {2}.",
                        this.parentDevice.Name,
                        waveplateIndex,
                        position));
            }

            Thread.Sleep(10);

            if(waveplateIndex == 0)
            {
                this.waveplate0Position = position;
            }
            else
            {
                this.waveplate1Position = position;
            }

            if (this.waveplate0Position == 0 && this.waveplate1Position == 45)
            {
                this.polarizationState = EPolarizationState.Horizontal;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.Vertical;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == 22.5)
            {
                this.polarizationState = EPolarizationState.Positive45;
            }
            else if (this.waveplate0Position == 0 && this.waveplate1Position == -22.5)
            {
                this.polarizationState = EPolarizationState.Negative45;
            }
            else if (this.waveplate0Position == 45 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.RightHandCircular;
            }
            else if (this.waveplate0Position == -45 && this.waveplate1Position == 0)
            {
                this.polarizationState = EPolarizationState.LeftHandCircular;
            }
            else
            {
                this.polarizationState = EPolarizationState.Unknown;
            }
        }

        #endregion

        #endregion
    }
}
