using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Devices.Requirements;
using Cybevel.Hardware.Factories;
using Cybevel.Hardware.Devices.ReturnLoss;

namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Builds IRDP instances from an RLM, a PTM or an external source, after checking the devices
    /// and the cameras from GetCameras. Overloads that gather cameras themselves throw
    /// InvalidOperationException for a bad camera count. Overloads that take a camera list throw
    /// ArgumentException instead.
    /// </summary>
    public class RDPFactory : IRDPFactory
    {
        public RDPFactory()
        {
            CatalogProviderFactory catalogProviderFactory = new();
            catalogProvider = catalogProviderFactory.CreateCatalogProvider();
            rdpFactoryExceptionDelegate = new RDPFactoryExceptionDelegate(catalogProvider);
            cameraExceptionDelegate = new CameraExceptionDelegate(catalogProvider);
        }

        /// <summary>
        /// Same as the parameterless constructor, except that the message catalog is chosen through
        /// cultureService. All exception and failure texts follow that culture.
        /// </summary>
        public RDPFactory(ICultureService cultureService)
        {
            CatalogProviderFactory catalogProviderFactory = new();
            catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
            rdpFactoryExceptionDelegate = new RDPFactoryExceptionDelegate(catalogProvider);
            cameraExceptionDelegate = new CameraExceptionDelegate(catalogProvider);
        }

        public bool CheckForCamera()
        {
            if (GetCameras().Any())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool CheckIfRLMMeetsHardwareRequirements(IRLM rlm)
        {
            return CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm).DeviceMeetsRequirements;
        }

        public bool CheckIfRLMMeetsHardwareRequirements(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
        {
            return CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm, cameras).DeviceMeetsRequirements;
        }

        public HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm)
        {
            // Passing null skips every camera check, so only the initialization, wavelength and
            // channel checks run.
            return CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm, null);
        }

        /// <summary>
        /// Checks whether all hardware requirements are met to create an <see cref="IRDP"/>.
        /// </summary>
        /// <remarks>
        /// If the <paramref name="rlm"/> contains <see cref="RDSPDetector"/>s, the
        /// <paramref name="cameras"/> list should be provided to ensure the detectors can be properly configured.
        /// </remarks>
        /// <param name="rlm">An initialized <see cref="IRLM"/> that will be evaluated.</param>
        /// <param name="cameras">Optionally included cameras from a result of the <see cref="GetCameras"/> method.</param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
        {
            // Every check runs and each failure is collected, so the result lists every reason.
            // deviceMeetsRequirements is false exactly when a failure was added.
            bool deviceMeetsRequirements = true;

            List<HardwareRequirementFailure<ERDPRequirementFailureReason>> requirementFailures = new();

            int rdspDetectorCount = 0;

            if (!rlm.IsInitialized)
            {
                // An uninitialized RLM throws instead of being reported as a failure.
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("RLM is uninitialized. The RLM must be initialized before it can be checked if it meets the RD-P hardware requirements."));
            }

            if (cameras != null)
            {
                // Only a non-null list goes to the empty-list check. Null means cameras are not
                // evaluated at all.
                cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);
            }

            // Either wavelength is enough. An RLM with 1300 but not 1310 passes.
            if (!(rlm.Wavelengths.Contains(1310) || rlm.Wavelengths.Contains(1300)))
            {
                deviceMeetsRequirements = false;
                requirementFailures.Add(new(ERDPRequirementFailureReason.MissingRequiredWavelength, catalogProvider.CurrentCatalog.GetString("RLM does not support the required wavelengths. An RD-P or RD-SP requires an RLM with a 1310nm or 1300nm wavelength.")));
            }

            //We cannot use rlm.NumberOfChannels property here because this will throw an InvalidOperationException when LP BIAS is installed and channel 0 only supports the minimum and maximum power levels.
            if (!rlm.Switches.Any(deviceSwitch => deviceSwitch.Index > 0) && rlm.Switches[0].NumberOfChannels < 2)
            {
                // Reached only when no switch has Index above 0 and switch 0 has fewer than 2
                // channels. Switches[0] is read only when no such switch exists.
                deviceMeetsRequirements = false;
                requirementFailures.Add(new(ERDPRequirementFailureReason.InsufficientChannels, catalogProvider.CurrentCatalog.GetString("RLM does not support the required number of channels. An RD-P or RD-SP requires an RLM with either an attached OSX or at least two outputs.")));
            }

            if (cameras != null)
            {
                rdspDetectorCount = rlm.Detectors.Count(detector => detector is RDSPDetector);

                // Several cameras are accepted only when at least one RDSPDetector exists. For
                // example, 2 cameras with 0 RD-SP detectors fail.
                if (cameras.Count > 1 && rdspDetectorCount == 0)
                {
                    deviceMeetsRequirements = false;
                    requirementFailures.Add(new(ERDPRequirementFailureReason.MultipleCamerasNotSupported, catalogProvider.CurrentCatalog.GetString("Multiple RD-P/RD-SP cameras found on the system. Multiple cameras is only supported for RD-SPs with RLM firmmware 02.08.16 or greater. All RD-SP detectors must have their camera serial numbers configured.")));
                }

                // Serial numbers are matched by exact string equality. The detector's value must
                // therefore have the form GetCameras produces, with leading zeros removed.
                List<RDSPDetector> disconnectedRDSPDetectors = rlm.Detectors.OfType<RDSPDetector>().Where(rdspDetector => !cameras.Any(camera => camera.CameraSerialNumber == rdspDetector.CameraSerialNumber)).ToList();

                if (disconnectedRDSPDetectors.Count > 0)
                {
                    deviceMeetsRequirements = false;
                    requirementFailures.Add(new(ERDPRequirementFailureReason.RDSPDetectorsMissingCameras, catalogProvider.CurrentCatalog.GetString("The following RD-SP detectors do not have their corresponding camera connected: {0}.", string.Join(", ", disconnectedRDSPDetectors.Select(rdspDetector => "Detector: " + rdspDetector.SerialNumber + " Camera: " + rdspDetector.CameraSerialNumber)))));
                }
            }

            return new HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason>(rlm, deviceMeetsRequirements, requirementFailures);
        }

        /// <summary>
        /// Creates an RD-P from an initialized RLM.
        /// </summary>
        /// <remarks>
        /// Automatically gathers all connected RD-P/RD-SP cameras.
        /// </remarks>
        /// <param name="rlm">An initialized <see cref="IRLM"/>.</param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDP(IRLM rlm)
        {
            rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(rlm);

            IReadOnlyList<CameraRecord> cameras = GetCameras();

            cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(cameras);

            return CreateRDP(rlm, cameras);
        }

        /// <summary>
        /// Creates an RD-P from an initialized RLM.
        /// </summary>
        /// <remarks>
        /// If the <paramref name="rlm"/> contains <see cref="RDSPDetector"/>s, the
        /// <paramref name="cameras"/> is required so that the detectors can be properly configured.
        /// </remarks>
        /// <param name="rlm">An initialized <see cref="IRLM"/>.</param>
        /// <param name="cameras">The results of the <see cref="GetCameras"/> method.</param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDP(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
        {
            rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(rlm);
            cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);

            HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> evaluationResult = CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm, cameras);

            if (!evaluationResult.DeviceMeetsRequirements)
            {
                // Only the first failure's message becomes the exception text. The full list is
                // available from CheckIfRLMMeetsHardwareRequirementsWithDetails.
                throw new InvalidOperationException(evaluationResult.RequirementFailures.First().Message);
            }

            //We need to create an RDSP if the RLM contains an rdsp detector.
            if (rlm.Detectors.Any(detector => detector.IsRDSP))
            {
                // One name is produced per RDSPDetector, in detector order. Each lookup finds a
                // camera, because the requirement check above fails for any RDSPDetector whose
                // serial number is not among cameras.
                List<string> connectedCameraNames = rlm.Detectors.OfType<RDSPDetector>()
                                                                 .Select(rdspDetector => cameras.FirstOrDefault(camera => camera.CameraSerialNumber == rdspDetector.CameraSerialNumber)?.CameraName)
                                                                 .ToList();

                if (connectedCameraNames.Count == 0)
                {
                    //Pass the only connected camera because we do not have any camera serial numbers configured in the RLM.
                    connectedCameraNames = new List<string>() { cameras.First().CameraName };
                }

                // The RD-SP path passes true to RLMCameraConfigurator, and the plain RD-P path
                // below passes false.
                ICameraConfigurator cameraConfigurator = new RLMCameraConfigurator(true);

                return new RDSP(connectedCameraNames, rlm, new RDPRLMCore(rlm, cameraConfigurator, catalogProvider), catalogProvider);
            }

            ICameraConfigurator cameraConfiguratorForRDP = new RLMCameraConfigurator(false);

            // Only the first camera is used. If no RDSPDetector is present, the requirement check
            // has already rejected lists with more than one camera.
            return new RDP(new List<string>() { cameras.First().CameraName }, new IDevice[] { rlm }, new RDPRLMCore(rlm, cameraConfiguratorForRDP, catalogProvider), catalogProvider);
        }

        /// <summary>
        /// Creates an RD-P from an initialized PTM.
        /// </summary>
        /// <remarks>
        /// Automatically gathers the connected RD-P camera.
        /// </remarks>
        /// <param name="ptm">An initialized <see cref="IPTM"/>.</param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDP(IPTM ptm)
        {
            rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(ptm);

            IReadOnlyList<CameraRecord> cameras = GetCameras();

            cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(cameras);

            // The gathered list is checked for more than one camera with
            // InvalidOperationException. The overload below checks again with ArgumentException.
            rdpFactoryExceptionDelegate.ThrowExceptionIfMultipleCamerasFoundForPTMRDP(cameras);

            return CreateRDP(ptm, cameras);
        }

        /// <summary>
        /// Creates an RD-P from an initialized PTM.
        /// </summary>
        /// <param name="ptm">An initialized <see cref="IPTM"/>.</param>
        /// <param name="cameras">The results of the <see cref="GetCameras"/> method. (Should only contain 1 camera)</param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDP(IPTM ptm, IReadOnlyList<CameraRecord> cameras)
        {
            rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(ptm);
            cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);
            rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfMultipleCamerasForPTMRDP(cameras);
            // A PTM that also implements IRDP is rejected, so an RD-P is never built on top of
            // another.
            rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfPTMisRDP(ptm);

            // The PTM's Name is handed to the configurator. The external source path below passes
            // a fixed label instead.
            ICameraConfigurator cameraConfigurator = new PTMCameraConfigurator(ptm.Name, catalogProvider);

            return new RDP(new List<string>() { cameras.First().CameraName }, new IDevice[] { ptm }, new RDPPTMCore(ptm, cameraConfigurator), catalogProvider);
        }

        /// <summary>
        /// Creates an RD-P.
        /// </summary>
        /// <remarks>
        /// Note that offsets full handling, loss compensation and calibration are <b>not supported</b> in this RD-P.
        /// This constructor is intended <b>only</b> to be used when performing simple measurements utilizing an external light source.
        /// Automatically gathers the connected RD-P camera.
        /// </remarks>
        /// <param name="wavelength">The wavelength of the external source in nm.</param>
        /// <param name="numberOfChannels">The number of RD-P channels.</param>
        /// <param name="lossCompensationConfiguration">
        /// Determines whether loss compenstation is configured in the RLM or the PTM.
        /// </param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM)
        {
            // No device is involved, so there is no initialization check, and the RDP gets an
            // empty device array.
            IReadOnlyList<CameraRecord> cameras = GetCameras();

            cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(cameras);

            rdpFactoryExceptionDelegate.ThrowExceptionIfMultipleCamerasFoundForExternalSourceRDP(cameras);

            return CreateRDPWithExternalSource(wavelength, numberOfChannels, cameras, lossCompensationConfiguration);
        }

        /// <summary>
        /// Creates an RD-P.
        /// </summary>
        /// <remarks>
        /// Note that offsets full handling, loss compensation and calibration are <b>not supported</b> in this RD-P.
        /// This constructor is intended <b>only</b> to be used when performing simple measurements utilizing an external light source.
        /// </remarks>
        /// <param name="wavelength">The wavelength of the external source in nm.</param>
        /// <param name="numberOfChannels">The number of RD-P channels.</param>
        /// <param name="cameras">The results of the <see cref="GetCameras"/> method. (Should only contain 1 camera)</param>
        /// <param name="lossCompensationConfiguration">
        /// Determines whether loss compenstation is configured in the RLM or the PTM.
        /// </param>
        /// <exception cref="ArgumentException"/>
        public IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, IReadOnlyList<CameraRecord> cameras, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM)
        {
            // Checks run in this order, so an empty list is reported before a bad wavelength or
            // channel count.
            cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);
            rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfInvalidWavelength(wavelength);
            rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfInvalidNumberOfChannels(numberOfChannels);
            rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfMultipleCamerasForExternalSourceRDP(cameras);

            ICameraConfigurator cameraConfigurator;

            // Any value other than RLM, not only PTM, selects the PTM configurator.
            if (lossCompensationConfiguration != ELossCompensationConfiguration.RLM)
            {
                cameraConfigurator = new PTMCameraConfigurator("External Source", catalogProvider);
            }
            else
            {
                cameraConfigurator = new RLMCameraConfigurator(false);
            }

            IRDPCore rdpCore = new RDPExternalCore(wavelength, numberOfChannels, cameraConfigurator);

            return new RDP(new List<string>() { cameras.First().CameraName }, Array.Empty<IDevice>(), rdpCore, catalogProvider);
        }

        /// <summary>
        /// Gets all connected RD-P/RD-SP cameras.
        /// </summary>
        public IReadOnlyList<CameraRecord> GetCameras()
        {
            List<CameraRecord> cameras;
            int cameraNumber = 0;
            cameras = new List<CameraRecord>();
            object propertyBagObject;
            
            //Create the system device enumerator.
            DirectShow.ICreateDevEnum createDevEnum = (DirectShow.ICreateDevEnum)Activator.CreateInstance(
                                                    Type.GetTypeFromCLSID(clsidSystemDeviceEnum));

            // Copied to a local because a static readonly field cannot be passed by ref.
            Guid videoInputDeviceCategory = clsidVideoInputDeviceCategory;
            createDevEnum.CreateClassEnumerator(ref videoInputDeviceCategory, out DirectShow.IEnumMoniker enumMoniker, 0);

            // A category with no devices leaves enumMoniker null, and an empty list is returned.
            if (enumMoniker != null)
            {
                DirectShow.IMoniker moniker;
                enumMoniker.RemoteNext(1, out moniker, out uint c);

                // c is the number of monikers fetched, and the loop ends when a fetch returns
                // none.
                while (c > 0)
                {
                    moniker.RemoteBindToStorage(null, null, ref iidIPropertyBag, out propertyBagObject);
                    DirectShow.IPropertyBag propBag = (DirectShow.IPropertyBag)propertyBagObject;
                    propBag.RemoteRead("FriendlyName", out object friendlyName, null, 0u, null);

                    // Only devices whose friendly name equals RDP_CAMERA_NAME are listed. Other
                    // video inputs are skipped but still released.
                    if (friendlyName.ToString() == RDP_CAMERA_NAME)
                    {
                        propBag.RemoteRead("DevicePath", out object devicePath, null, 0u, null);

                        //Adjust the camera name if there is more than one camera.
                        if (cameraNumber == 0)
                        {
                            // The serial number is the second ':'-separated field of DevicePath
                            // with leading zeros trimmed. For example, "a:000123:b" gives "123".
                            cameras.Add(new(
                                    friendlyName.ToString(),
                                    devicePath.ToString().Split(':')[1].TrimStart('0')
                                    ));
                        }
                        else
                        {
                            // Later matches get a numeric suffix: the second camera becomes
                            // "<friendly name> 1" and the third "<friendly name> 2".
                            cameras.Add(new(
                                    $"{friendlyName} {cameraNumber}",
                                    devicePath.ToString().Split(':')[1].TrimStart('0')
                                    ));
                        }

                        cameraNumber++;
                    }

                    // Each property bag and moniker is released on every pass, matched or not, so
                    // COM references do not build up across devices.
                    Marshal.ReleaseComObject(propBag);
                    Marshal.ReleaseComObject(moniker);

                    enumMoniker.RemoteNext(1, out moniker, out c);
                }
                Marshal.ReleaseComObject(enumMoniker);
            }

            Marshal.ReleaseComObject(createDevEnum);
            return cameras;
        }

        private static readonly Guid clsidSystemDeviceEnum = new("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");
        private static readonly Guid clsidVideoInputDeviceCategory = new("860BB310-5D01-11d0-BD3B-00A0C911CE86");
        /// <summary>
        /// Not readonly because it is passed by ref to RemoteBindToStorage. A static readonly field
        /// cannot be passed by ref outside a static constructor.
        /// </summary>
        private static Guid iidIPropertyBag = new Guid("55272A00-42CB-11CE-8135-00AA004BB851");

        private const string RDP_CAMERA_NAME = "DMM 37UX178-ML";
        private readonly ICatalogProvider catalogProvider;
        private readonly RDPFactoryExceptionDelegate rdpFactoryExceptionDelegate;
        private readonly CameraExceptionDelegate cameraExceptionDelegate;
    }
}
