using System;
using System.Collections.Generic;
using System.Linq;
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P;
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;
using Cybevel.Hardware.Devices.Requirements;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Factories;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// A simulated factory for creating Cybevel.Hardware.Devices.IRDP objects
	/// </summary>
	public class SimulatedRDPFactory : IRDPFactory
	{
		private readonly RDPFactory rdpFactory;
		private IReadOnlyList<CameraRecord> cameras;
		private int failureChance;
		private List<IEnumerable<int?>> mappings;

		/// <summary>
		/// The catalog provider to use for the factory
		/// </summary>
		private readonly ICatalogProvider catalogProvider;

		/// <summary>
		/// Delegate responsible for throwing exceptions based on RDPFactoryExceptionType
		/// </summary>
		private readonly RDPFactoryExceptionDelegate rdpFactoryExceptionDelegate;

		/// <summary>
		/// Delegate responsible for throwing exceptions based on CameraExceptionType
		/// </summary>
		private readonly CameraExceptionDelegate cameraExceptionDelegate;

		/// <summary>
		/// constructor
		/// </summary>
		public SimulatedRDPFactory()
		{
			CatalogProviderFactory catalogProviderFactory = new CatalogProviderFactory();

			rdpFactory = new RDPFactory();
			// The default fake camera lets the parameterless CreateRDP overloads succeed without
			// any configuration.
			ConfigureCameras(new List<CameraRecord>() { new CameraRecord("Fake Camera", "21436587") });
			catalogProvider = catalogProviderFactory.CreateCatalogProvider();
			// -1 marks "no failure chance configured"; see the check in CreateRDP.
			failureChance = -1;
			// Null means no preset mappings are pushed to created devices.
			mappings = null;

			rdpFactoryExceptionDelegate = new RDPFactoryExceptionDelegate(catalogProvider);
			cameraExceptionDelegate = new CameraExceptionDelegate(catalogProvider);
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="cultureService">The culture service to use for the factory</param>
		public SimulatedRDPFactory(ICultureService cultureService)
		{
			CatalogProviderFactory catalogProviderFactory = new CatalogProviderFactory();

			rdpFactory = new RDPFactory(cultureService);
			// The default fake camera lets the parameterless CreateRDP overloads succeed without
			// any configuration.
			ConfigureCameras(new List<CameraRecord>() { new CameraRecord("Fake Camera", "21436587") });
			catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);

			rdpFactoryExceptionDelegate = new RDPFactoryExceptionDelegate(catalogProvider);
			cameraExceptionDelegate = new CameraExceptionDelegate(catalogProvider);
		}

		/// <summary>
		/// Indicates whether this instance of the factory is simulating always creating RDSP devices or RDP devices
		/// </summary>
		public bool AlwaysCreateRDSP { get; private set; }

		/// <summary>
		/// Whether or not the factory finds a supported camera
		/// </summary>
		public bool CheckForCamera()
		{
			// An empty configured list reports no camera, which makes the parameterless CreateRDP
			// overloads throw through ThrowExceptionIfCameraNotFound.
			return cameras.Count > 0;
		}

		/// <summary>
		/// Gets the cameras available for use with the RDP
		/// </summary>
		/// <returns>The cameras if found, otherwise an empty collection</returns>
		public IReadOnlyList<CameraRecord> GetCameras()
		{
			return cameras;
		}

		/// <summary>
		/// Whether or not the <paramref name="RLM"/> meets the hardware requirements for RDP 
		/// </summary>
		/// <exception cref="System.ArgumentNullException"/> if <paramref name="RLM"/> is null
		/// <exception cref="ArgumentException"/> if IDList contains duplicate IDs
		/// <exception cref="IndexOutOfRangeException"/> if <paramref name="RLM"/>'s MinimumSupportedSoftwareVersion or MaximumSupportedSoftwareVersion can't be parsed as a double
		public bool CheckIfRLMMeetsHardwareRequirements(IRLM RLM)
		{
			return rdpFactory.CheckIfRLMMeetsHardwareRequirements(RLM);
		}

		/// <summary>
		/// Whether or not the <paramref name="rlm"/> meets the hardware requirements for RDP with the provided cameras
		/// </summary>
		/// <exception cref="System.ArgumentNullException"/> if <paramref name="rlm"/> is null or if<paramref name="cameras"/> is empty.
		/// <exception cref="ArgumentException"/> if IDList contains duplicate IDs
		/// <exception cref="IndexOutOfRangeException"/> if <paramref name="rlm"/>'s MinimumSupportedSoftwareVersion or MaximumSupportedSoftwareVersion can't be parsed as a double
		public bool CheckIfRLMMeetsHardwareRequirements(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
		{
			return rdpFactory.CheckIfRLMMeetsHardwareRequirements(rlm, cameras);
		}

		/// <summary>
		/// Checks if RLM requirements are met as well as any reasons for failure
		/// </summary>
		/// <returns>An object indicating whether or not the device meets the hardware requirement, and any Reason if it doesn't</returns>
		/// <exception cref="ArgumentNullException"/> if <paramref name="rlm"/> is null.
		/// <exception cref="ArgumentException"/> if IDList contains duplicate IDs
		/// <exception cref="IndexOutOfRangeException"/> if <paramref name="rlm"/>'s MinimumSupportedSoftwareVersion or MaximumSupportedSoftwareVersion can't be parsed as a double
		public HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm)
		{
			return rdpFactory.CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm);
		}

		/// <summary>
		/// Checks if RLM requirements are met as well as any reasons for failure
		/// </summary>
		/// <returns>An object indicating whether or not the device meets the hardware requirement, and any Reason if it doesn't</returns>
		/// <exception cref="ArgumentNullException"/> if <paramref name="rlm"/> is null or if<paramref name="cameras"/> is empty.
		/// <exception cref="ArgumentException"/> if IDList contains duplicate IDs
		/// <exception cref="IndexOutOfRangeException"/> if <paramref name="rlm"/>'s MinimumSupportedSoftwareVersion or MaximumSupportedSoftwareVersion can't be parsed as a double
		public HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
		{
			return rdpFactory.CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm, cameras);
		}

		/// <summary>
		/// Create an instance of Cybevel.Hardware.Devices.IRDP
		/// </summary>
		/// <returns>An instance of IRDP</returns>
		/// <exception cref="ArgumentNullException">Thrown if rlm is null.</exception>
		/// <exception cref="InvalidOperationException">Thrown if the rlm doesn't meet the Hardware requirements.</exception>
		public IRDP CreateRDP(IRLM rlm)
		{
			// The device is validated before cameras are read, so an uninitialized RLM is reported
			// even when no camera is configured.
			rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(rlm);

			IReadOnlyList<CameraRecord> foundCameras = GetCameras();

			cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(foundCameras);

			// The delegated overload repeats the device and empty-list checks on the found
			// cameras.
			return CreateRDP(rlm, foundCameras);
		}

		/// <summary>
		/// Create an instance of Cybevel.Hardware.Devices.IRDP
		/// </summary>
		/// <param name="cameras">The cameras you would like the returned IRDP instance to be configured for</param>
		/// <returns>An instance of IRDP</returns>
		/// <exception cref="ArgumentNullException">Thrown if cameras is null or <paramref name="cameras"/> is empty or rlm is null.</exception>
		/// <exception cref="InvalidOperationException">Thrown if the rlm doesn't meet the Hardware requirements.</exception>
		public IRDP CreateRDP(IRLM rlm, IReadOnlyList<CameraRecord> cameras)
		{
			rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(rlm);
			cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);

			ISimulatedRDP simulatedRdp;
			ICameraConfigurator cameraConfigurator;

			// Requirements are evaluated against the RLM and the cameras passed in, as the real
			// factory does.
			HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> requirementsEvaluationResult = CheckIfRLMMeetsHardwareRequirementsWithDetails(rlm, cameras);
			if (requirementsEvaluationResult.DeviceMeetsRequirements is false)
			{
				// Only the first requirement failure becomes the exception message; any further
				// failures are dropped.
				throw new InvalidOperationException(requirementsEvaluationResult.RequirementFailures.First().Message);
			}

			// An RDSP is built when forced, or when every requested camera's serial number matches
			// the CameraSerialNumber of some RDSPDetector on the RLM. All on an empty sequence is
			// true, but the empty-list check above prevents that case from reaching here. A single
			// camera without a matching RDSP detector produces a plain SimulatedRDP.
			if (AlwaysCreateRDSP || cameras.All(camera => rlm.Detectors.Any(detector => detector is RDSPDetector rdspDetector && rdspDetector.CameraSerialNumber == camera.CameraSerialNumber)))
			{
				cameraConfigurator = new RLMCameraConfigurator(true);
				simulatedRdp = new SimulatedRDSP(rlm, new RDPRLMCore(rlm, cameraConfigurator, catalogProvider), catalogProvider);
			}
			else
			{
				cameraConfigurator = new RLMCameraConfigurator(false);
				simulatedRdp = new SimulatedRDP(new IDevice[] { rlm }, new RDPRLMCore(rlm, cameraConfigurator, catalogProvider), catalogProvider);
			}

			// -1 is the "not configured" sentinel set by the parameterless constructor, so only an
			// explicit ConfigureFailureChance call reaches the simulated device. The
			// culture-service constructor never assigns failureChance, leaving the int default of
			// 0, which is not -1 and is therefore passed on as a failure chance of 0.
			if (failureChance != -1)
			{
				simulatedRdp.ConfigureFailureChance(failureChance);
			}

			// Mappings are applied only to RLM-based devices; the PTM and external-source
			// overloads build their SimulatedRDP without failure chance or mappings.
			if (mappings != null)
			{
				simulatedRdp.ConfigureMappings(mappings);
			}

			return simulatedRdp;
		}

		/// <summary>
		/// Create an instance of Cybevel.Hardware.Devices.IRDP using a PTM to remove loss at the measurement cable.
		/// </summary>
		/// <param name="ptm">The UninitializedPTM that you would like to use to control loss at the measurement cable.</param>
		/// <returns>An instance of IRDP.</returns>
		/// <exception cref="ArgumentException">Thrown if there is a camera detected but it appears to be a RLM camera.</exception>
		/// <exception cref="InvalidOperationException">Thrown if more than one suitable camera is discovered.</exception>
		public IRDP CreateRDP(IPTM ptm)
		{
			rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(ptm);

			IReadOnlyList<CameraRecord> foundCameras = GetCameras();

			cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(foundCameras);
			// PTM-based devices accept exactly one camera, so discovery fails when more than one
			// is configured, before the argument overload is reached.
			rdpFactoryExceptionDelegate.ThrowExceptionIfMultipleCamerasFoundForPTMRDP(foundCameras);

			return CreateRDP(ptm, foundCameras);
		}

		/// <summary>
		/// Create an instance of Cybevel.Hardware.Devices.IRDP using a PTM to remove loss at the measurement cable.
		/// </summary>
		/// <param name="ptm">The UninitializedPTM that you would like to use to control loss at the measurement cable.</param>
		/// <param name="cameras">A list of one camera you will be using as the measurement camera for the RDP.</param>
		/// <returns>An instance of IRDP.</returns>
		/// <exception cref="ArgumentException">Thrown if multiple cameras are included in the <paramref name="cameras"/> parameter and/or there is a camera detected but it appears to be a RLM camera.</exception>
		/// <exception cref="ArgumentNullException">Thrown if ptm cameras are null.</exception>
		/// <exception cref="InvalidOperationException">Thrown if ptm is null.</exception>
		public IRDP CreateRDP(IPTM ptm, IReadOnlyList<CameraRecord> cameras)
		{
			rdpFactoryExceptionDelegate.ThrowExceptionIfDeviceUninitialized(ptm);
			cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);
			rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfMultipleCamerasForPTMRDP(cameras);
			// This runs after the camera checks, so a camera-count error is reported before a PTM
			// type error.
			rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfPTMisRDP(ptm);

			// The PTM's name is passed so the camera configurator can refer to the
			// loss-compensation device.
			ICameraConfigurator cameraConfigurator = new PTMCameraConfigurator(ptm.Name, catalogProvider);
			IRDPCore core = new RDPPTMCore(ptm, cameraConfigurator);

			return new SimulatedRDP(new IDevice[] { ptm }, core, catalogProvider);
		}

		/// <summary>
		/// Creates an instance of IRDP using an external source at the measurement fiber and potentially a PTM at the reference fiber to compensate for loss
		/// </summary>
		/// <param name="wavelength">The center wavelength of the light source at the measurement fiber.</param>
		/// <param name="lossCompensationConfiguration">The configuration of the loss compensation fibers. Defaults to removing loss with the RLM.</param>
		/// <param name="numberOfChannels">The number of DWDM channels the source can support.</param>
		/// <returns>An instance of IRDP</returns>
		public IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM)
		{
			IReadOnlyList<CameraRecord> foundCameras = GetCameras();

			cameraExceptionDelegate.ThrowExceptionIfCameraNotFound(foundCameras);
			// External-source devices accept exactly one camera, matching the argument check in
			// the overload below.
			rdpFactoryExceptionDelegate.ThrowExceptionIfMultipleCamerasFoundForExternalSourceRDP(foundCameras);

			return CreateRDPWithExternalSource(wavelength, numberOfChannels, foundCameras, lossCompensationConfiguration);
		}

		/// <summary>
		/// Creates an instance of IRDP using an external source at the measurement fiber and potentially a PTM at the reference fiber to compensate for loss
		/// </summary>
		/// <param name="wavelength">The center wavelength of the light source at the measurement fiber.</param>
		/// <param name="cameras">A list of one camera you will be using as the measurement camera for the RDP.</param>
		/// <param name="lossCompensationConfiguration">The configuration of the loss compensation fibers. Defaults to removing loss with the RLM.</param>
		/// <param name="numberOfChannels">The number of DWDM channels the source can support.</param>
		/// <returns>An instance of IRDP</returns>
		/// <exception cref="ArgumentException">Thrown if multiple cameras are included in the <paramref name="cameras"/> parameter or if <paramref name="numberOfChannels"/> is <c>0</c> or <c>1</c>.</exception>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="cameras"/> is null or empty.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="wavelength"/> is out of range.</exception>
		public IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, IReadOnlyList<CameraRecord> cameras, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM)
		{
			cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);
			rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfInvalidWavelength(wavelength);
			// The wavelength is validated before the channel count, so a call with both invalid
			// reports the wavelength.
			rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfInvalidNumberOfChannels(numberOfChannels);
			rdpFactoryExceptionDelegate.ThrowArgumentExceptionIfMultipleCamerasForExternalSourceRDP(cameras);

			// Only the RLM setting uses an RLM-style configurator; every other enum value falls to
			// a PTM configurator labelled "External Source".
			ICameraConfigurator cameraConfigurator = lossCompensationConfiguration switch
			{
				ELossCompensationConfiguration.RLM => new RLMCameraConfigurator(false),
				_ => new PTMCameraConfigurator("External Source", catalogProvider),
			};

			IRDPCore core = new RDPExternalCore(wavelength, numberOfChannels, cameraConfigurator);

			// No physical device backs an external-source RDP, so the device list is empty.
			return new SimulatedRDP(new IDevice[] { }, core, catalogProvider);
		}

		/// <summary>
		/// configures the cameras that will be returned by CheckForCamera and GetCamera.
		/// </summary>
		/// <param name="cameras">the cameras to return on calls to GetCameras and CheckForCamera</param>
		public void ConfigureCameras(IReadOnlyList<CameraRecord> cameras)
		{
			// The list is stored by reference, not copied, and is returned as-is from GetCameras.
			// A null list makes CheckForCamera throw rather than return false.
			this.cameras = cameras;
		}

		/// <summary>
		/// Configures whether the factory will return an RDSP object when calls to CreateRDP are made
		/// </summary>
		/// <param name="alwaysCreateRDSP">Whether or not the factory creates RDSP objects</param>
		public void ConfigureRDSPCreation(bool alwaysCreateRDSP)
		{
			// While this is set, the RLM overload of CreateRDP builds an RDSP even when the RLM
			// has no matching RDSP detectors.
			AlwaysCreateRDSP = alwaysCreateRDSP;
		}

		/// <summary>
		/// Configures how often the factory simulates calls to methods failing and producing exceptions
		/// </summary>
		/// <param name="failureChance">percentage (inclusive) of time that the factory should simulate calls to methods failing and producing exceptions</param>
		public void ConfigureFailureChance(int failureChance)
		{
			// The value is stored unchecked and forwarded as-is to each RLM-based device created
			// afterwards. -1 switches forwarding back off.
			this.failureChance = failureChance;
		}

		/// <summary>
		/// Configures the mapping that will be used to simulate results from the methods
		/// </summary>
		/// <param name="mapping">The mapping that will be simulated</param>
		public void ConfigureMapping(IEnumerable<int?> mapping)
		{
			// A single mapping is wrapped in a one-element list, so every simulation repeats the
			// same mapping.
			ConfigureMappings(new List<IEnumerable<int?>>() { mapping });
		}

		/// <summary>
		/// Configures the mapping that will be used to simulate results from the methods
		/// </summary>
		/// <param name="mappings">The mapping that will be simulated on each simulation. After the last mapping is used, the next starts at the first mapping</param>
		public void ConfigureMappings(List<IEnumerable<int?>> mappings)
		{
			// ToList copies the outer list so later changes to the caller's list do not alter what
			// the factory hands out. The inner sequences are not copied, and a null argument
			// throws here from ToList.
			this.mappings = mappings.ToList();
		}
	}
}
