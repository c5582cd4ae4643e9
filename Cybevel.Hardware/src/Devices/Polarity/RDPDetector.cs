/*
 * Wraps one named camera as a detector: it builds an imaging control and frame-snap sink on
 * ImagingThread, binds them to CameraName, and has rdpCore apply settings. Teardown and live-feed
 * calls run directly when the caller's thread is MTA; otherwise they are queued onto
 * ImagingThread. The connection check and the live-feed calls read ImagingControl without a null
 * check, so an initialize must run first.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Nito.Disposables;
using TIS.Imaging;
using Hardware.Generators.Attributes;

namespace Cybevel.Hardware.Devices.Polarity
{
    [GenerateSyncMethods]
    internal class RDPDetector : IDisposable
    {
        /// <summary>
        /// Supplied by the caller and handed the current ImagingControl whenever camera settings or
        /// loss-compensation settings are applied.
        /// </summary>
        private readonly Polarity.RD_P.Core.IRDPCore rdpCore;

        public RDPDetector(int index, string cameraName, Polarity.RD_P.Core.IRDPCore rdpCore)
        {
            this.rdpCore = rdpCore;
            Index = index;
            CameraName = cameraName;
            ImagingThread = new AsyncContextThread();
        }

        ~RDPDetector()
        {
            Dispose();
        }

        public int Index { get; private set; }

        public ICImagingControl ImagingControl { get; private set; }

        public FrameSnapSink FrameSnapSink { get; private set; }

        public string CameraName { get; private set; }

        public AsyncContextThread ImagingThread { get; private set; }

        /// <summary>
        /// Any code can set this to mark the camera faulty, which makes the next connection check
        /// rebuild it; a successful initialize clears it.
        /// </summary>
        public bool CameraHasError { get; set; }

        public void Dispose()
        {
            // Uninitialize must run before the thread is joined and disposed, because it may queue
            // disposal onto ImagingThread.
            Uninitialize();
            ImagingThread.Join();
            ImagingThread.Dispose();
            GC.SuppressFinalize(this);
        }

        [GenerateSyncMethod]
        public async Task InitializeAsync(Polarity.CameraSettings cameraSettings)
        {
            try
            {
                await ImagingThread.Factory.Run(() =>
                {
                    // On a re-initialize the old control and sink are disposed only while the
                    // control is still live, so calling again after a teardown just builds new
                    // ones.
                    if (ImagingControl != null && !ImagingControl.IsDisposed)
                    {
                        ImagingControl?.Dispose();
                        FrameSnapSink?.Dispose();
                    }

                    ImagingControl = new ICImagingControl();
                    FrameSnapSink = new FrameSnapSink();

                    // The sink and device are set before Refresh, so rdpCore configures a control
                    // already bound to CameraName.
                    ImagingControl.Sink = FrameSnapSink;
                    ImagingControl.Device = CameraName;

                    Refresh(cameraSettings);

                    CameraHasError = false;
                });
            }
            catch (Exception)
            {
                // Any failure, including one from Refresh, disposes the partly built control and
                // rethrows; the control is left disposed rather than null, so a later connection
                // check sees IsDisposed and rebuilds.
                Uninitialize();
                throw;
            }
        }

        public void Uninitialize()
        {
            if (ImagingControl != null && !ImagingControl.IsDisposed)
            {
                // Does nothing when there is no control or it is already disposed, so repeated
                // calls add nothing; a non-MTA caller blocks until ImagingThread has run the
                // disposal.
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
                {
                    ImagingControl.Dispose();
                    FrameSnapSink.Dispose();
                }
                else
                {
                    ImagingThread.Factory.Run(() =>
                    {
                        ImagingControl.Dispose();
                        FrameSnapSink.Dispose();
                    }).Wait();
                }
            }
        }

        [GenerateSyncMethod]
        public async Task CheckCameraConnectionAndFixIfPossibleAsync(Polarity.CameraSettings cameraSettings, bool startCameraFeed)
        {
            // Example: with DeviceValid false and startCameraFeed true, the camera is torn down,
            // initialized with cameraSettings, and its live feed restarted; when all three checks
            // pass nothing is done.
            if (ImagingControl.IsDisposed || !ImagingControl.DeviceValid || CameraHasError)
            {
                Uninitialize();
                await InitializeAsync(cameraSettings);

                if (startCameraFeed)
                {
                    await StartCameraLiveFeedAsync();
                }
            }
        }

        [GenerateSyncMethod]
        public async Task StartCameraLiveFeedAsync()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                ImagingControl.LiveStart();
            }
            else
            {
                await ImagingThread.Factory.Run(() =>
                {
                    ImagingControl.LiveStart();
                }); 
            }
        }

        [GenerateSyncMethod]
        public async Task StopCameraLiveFeedAsync()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                ImagingControl.LiveStop();
            }
            else
            {
                await ImagingThread.Factory.Run(() =>
                {
                    ImagingControl.LiveStop();
                });
            }
        }

        public void Refresh(Polarity.CameraSettings cameraSettings)
        {
            // Runs on the calling thread; during initialize it is called from inside the
            // ImagingThread work.
            rdpCore.ConfigureCameraSettings(cameraSettings, ImagingControl);
        }

        public void ConfigureCameraLossCompensationSettings(Polarity.CameraSettings cameraSettings)
        {
            rdpCore.ConfigureCameraLossCompensationSettings(cameraSettings, ImagingControl);
        }

        /// <summary>
        /// Takes the same steps as InitializeAsync but blocks with GetAwaiter().GetResult(), so the
        /// original exception, not an AggregateException, reaches the catch.
        /// </summary>
        public void Initialize(Polarity.CameraSettings cameraSettings)
        {
            try
            {
                ImagingThread.Factory.Run(() =>
                {
                    if (ImagingControl != null && !ImagingControl.IsDisposed)
                    {
                        ImagingControl?.Dispose();
                        FrameSnapSink?.Dispose();
                    }

                    ImagingControl = new ICImagingControl();
                    FrameSnapSink = new FrameSnapSink();

                    ImagingControl.Sink = FrameSnapSink;
                    ImagingControl.Device = CameraName;

                    Refresh(cameraSettings);

                    CameraHasError = false;
                }).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                Uninitialize();
                throw;
            }
        }

        public void CheckCameraConnectionAndFixIfPossible(Polarity.CameraSettings cameraSettings, bool startCameraFeed)
        {
            if (ImagingControl.IsDisposed || !ImagingControl.DeviceValid || CameraHasError)
            {
                Uninitialize();
                Initialize(cameraSettings);

                if (startCameraFeed)
                {
                    StartCameraLiveFeed();
                }
            }
        }

        public void StartCameraLiveFeed()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                ImagingControl.LiveStart();
            }
            else
            {
                ImagingThread.Factory.Run(() =>
                {
                    ImagingControl.LiveStart();
                }).GetAwaiter().GetResult();
            }
        }

        public void StopCameraLiveFeed()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
            {
                ImagingControl.LiveStop();
            }
            else
            {
                ImagingThread.Factory.Run(() =>
                {
                    ImagingControl.LiveStop();
                }).GetAwaiter().GetResult();
            }
        }
    }
}
