using Hardware.Generators.Attributes;

using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Modular.Modules;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// The device delegate for a device that implements the detector device with darking behavior.
    /// </summary>
    [GenerateSyncMethods]
    internal class SimulatedDetectorDeviceDelegate : IDetectorDeviceWithDarking
    {
        /// <summary>
        /// The object to convert between a dark state and its enumeration equivalent.
        /// </summary>
        private readonly DarkStateConverter darkStateConverter;

        /// <summary>
        /// The device exception delegate.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// The parent device.
        /// </summary>
        private readonly IDetectorDeviceWithDarking parentDevice;

        /// <summary>
        /// The catalog provider.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// State of darks known by transmitter.
        /// </summary>
        private bool[] darks;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedDetectorDeviceDelegate"/> class.
        /// </summary>
        /// <param name="parentDevice">The parent instance</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        public SimulatedDetectorDeviceDelegate(IDetectorDeviceWithDarking parentDevice, ICatalogProvider catalogProvider)
        {
            // Simulated device that keeps dark state in memory; almost every other member throws
            // NotSupportedException.
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;
            this.darkStateConverter = new DarkStateConverter();
            // Initialization and detector-range checks are delegated to this helper, which reads
            // the parent device rather than this class.
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            // The dark array is created lazily on first use, because NumberOfDetectors of the
            // parent may not be readable until it is initialized.
            this.darks = null;
        }

        /// <summary>
        /// Does nothing for the simulated detector device delegate.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public string Name => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public string SerialNumber => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public Version FirmwareVersion => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public string Address => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public bool IsInitialized => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public int NumberOfDetectors => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public IReadOnlyList<DeviceDetector> Detectors => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        IReadOnlyList<IModule> IDetectorDevice.Detectors => throw new NotSupportedException("This is not supported for the simulated detector device delegate.");

        /// <summary>
        /// Perform dark on all detectors.
        /// </summary>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            // The initialization check runs before the array is created, so an uninitialized
            // device never sizes the array.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.InitializeDarksIfNeeded();

            // The bound is NumberOfDetectors + 1 to match the array length, so slot 0 as well as 1
            // through NumberOfDetectors is marked dark; with 4 detectors, five slots are set.
            for ( var detector = 0; detector < this.parentDevice.NumberOfDetectors + 1; detector++ )
            {
                this.darks[ detector ] = true;
            }

            // Sleeps 100 ms per array slot to mimic instrument timing; with 4 detectors the call
            // takes about 500 ms.
            for ( var detector = 0; detector < this.parentDevice.NumberOfDetectors + 1; detector++ )
            {
                // Cancellation stops only the delay; the darks set above remain set.
                await Task.Delay( 100, cancellationToken );
            }
        }

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task InitializeAsync() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns> <see cref="ETimeout"/>.</returns> 
        public ETimeout GetTimeout() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <param name="timeout"> <see cref="ETimeout"/>.</param>
        public void SetTimeout( ETimeout timeout ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task<bool> PingAsync() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task RefreshAsync() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task ResetAsync() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public void Uninitialize() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Dark detector part.
        /// </summary>
        /// <param name="detector">The detector.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        /// <exception cref="DeviceDetectorOutOfRangeException">A <see cref="DeviceDetectorOutOfRangeException"/> exception is thrown when the detector is out of range.</exception>
        [GenerateSyncMethod]
        public async Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            // The detector number is range-checked by the helper before it indexes the array, so
            // an accepted number must lie within 0 through NumberOfDetectors.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            this.InitializeDarksIfNeeded();

            // The dark is recorded before the delay, so a cancelled call still leaves the detector
            // marked dark.
            this.darks[ detector ] = true;
            await Task.Delay( 100, cancellationToken );
        }

        /// <summary>
        /// Get detector dark state.
        /// </summary>
        /// <param name="detector">The detector.</param>
        /// <param name="cancellationToken">A token that can be used to cancel the operation.</param>
        /// <exception cref="DeviceDetectorOutOfRangeException">A <see cref="DeviceDetectorOutOfRangeException"/> exception is thrown when the detector is out of range.</exception>
        [GenerateSyncMethod]
        public async Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            this.InitializeDarksIfNeeded();

            // The 10 ms delay mimics a query; cancelling it throws before any state is returned.
            await Task.Delay( 10, cancellationToken );

            // The flag is turned into the "1" or "0" reply text so the same converter as for real
            // device replies yields the enum.
            return this.darkStateConverter.ToEnum( this.darks[ detector ] ? "1" : "0" );
        }

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task<string> QueryAsync( string command, CancellationToken cancellationToken = default ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task WriteAsync( string command, CancellationToken cancellationToken = default ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        [GenerateSyncMethod]
        public Task<string> ReadAsync( CancellationToken cancellationToken = default ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Initializes the darks if needed.
        /// </summary>
        private void InitializeDarksIfNeeded()
        {
            // The array is sized once from the parent's count with one spare slot so detector
            // numbers can index it directly; if the count changes later, the size does not.
            this.darks ??= new bool[ this.parentDevice.NumberOfDetectors + 1 ];
        }

        /// <summary>
        /// Dark all detectors part.
        /// </summary>
        public void DarkAllDetectors()
        {
            // Blocking copy of DarkAllDetectorsAsync with the same slots and the same 100 ms per
            // slot.
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.InitializeDarksIfNeeded();

            for ( var detector = 0; detector < this.parentDevice.NumberOfDetectors + 1; detector++ )
            {
                this.darks[ detector ] = true;
            }

            for ( var detector = 0; detector < this.parentDevice.NumberOfDetectors + 1; detector++ )
            {
                Thread.Sleep( 100 );
            }
        }

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public void Initialize() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public bool Ping() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public void Refresh() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public void Reset() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Dark target detector part.
        /// </summary>
        /// <param name="detector">The detector.</param>
        /// <exception cref="DeviceDetectorOutOfRangeException">A <see cref="DeviceDetectorOutOfRangeException"/> exception is thrown when the detector is out of range.</exception>
        public void DarkDetector( int detector )
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound( detector );
            this.InitializeDarksIfNeeded();

            // Set before sleeping, as in DarkDetectorAsync; a detector never darked reads back as
            // "0".
            this.darks[ detector ] = true;
            Thread.Sleep( 100 );
        }

        /// <summary>
        /// Get detector dark state.
        /// </summary>
        /// <param name="detector">The detector.</param>
        /// <exception cref="DeviceDetectorOutOfRangeException">A <see cref="DeviceDetectorOutOfRangeException"/> exception is thrown when the detector is out of range.</exception>
        public EDarkState GetDetectorDarkState( int detector )
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound( detector );
            this.InitializeDarksIfNeeded();

            // Same 10 ms simulated query time as the async version, but it cannot be cancelled.
            Thread.Sleep( 10 );

            return this.darkStateConverter.ToEnum( this.darks[ detector ] ? "1" : "0" );
        }

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public string Query( string command ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        public void Write( string command ) => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );

        /// <summary>
        /// Not supported for the simulated detector device delegate. Throws a <see cref="NotSupportedException"/> exception.
        /// </summary>
        /// <returns>The response.</returns> 
        public string Read() => throw new NotSupportedException( "This is not supported for the simulated detector device delegate." );
    }
}
