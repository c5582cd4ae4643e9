/*
 * Checks that every camera is matched by serial number to an RD-SP detector on one of the given
 * RLMs, and reports any unmatched cameras as a single failure. Bad arguments and uninitialized
 * RLMs throw instead of being reported, and a lone camera passes without any matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Requirements;
using Cybevel.Hardware.Devices.ReturnLoss;

namespace Cybevel.Hardware.Devices.Polarity
{
	public class RDSPCameraValidator
	{
		readonly ICatalogProvider catalogProvider;

		readonly CameraExceptionDelegate cameraExceptionDelegate;

		public RDSPCameraValidator(ICatalogProvider catalogProvider)
		{
			this.catalogProvider = catalogProvider;
			cameraExceptionDelegate = new(catalogProvider);
		}

		public SystemHardwareRequirementsEvaluationResult<ERDSPSystemHardwareRequirementsFailureReason>
		CheckIfAllCamerasAssociatedWithRDSPDetectors(IEnumerable<IRLM> rlms,
			IReadOnlyList<CameraRecord> cameras)
		{
			bool success = true;
			List<HardwareRequirementFailure<ERDSPSystemHardwareRequirementsFailureReason>> failures = [];

			// The RLM checks run before the camera checks, so when both arguments are null the RLM
			// error is the one thrown.
			if (rlms == null)
			{
				throw new ArgumentNullException(nameof(rlms),
					catalogProvider.CurrentCatalog.GetString("The RLM list cannot be null."));
			}

			if (cameras == null)
			{
				throw new ArgumentNullException(nameof(cameras),
					catalogProvider.CurrentCatalog.GetString("The camera list cannot be null."));
			}

			// rlms is enumerated here and again further down, so the sequence must yield the same
			// RLMs each time it is read.
			if (rlms.Any(rlm => !rlm.IsInitialized))
			{
				throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString(
					"One or more RLMs are uninitialized. All RLMs must be initialized before it can " +
					"be checked if the cameras are associated with RD-SP detectors."));
			}

			cameraExceptionDelegate.ThrowArgumentExceptionIfCameraListIsEmpty(cameras);

			// The result carries all RLMs as its subdevices, whether or not a failure was found.
			IReadOnlyList<IDevice> subdevices = rlms.ToList().AsReadOnly();

			// With one camera no detector lookup happens, so it passes even if no RD-SP detector
			// names its serial number.
			if (cameras.Count == 1)
			{
				return new SystemHardwareRequirementsEvaluationResult<ERDSPSystemHardwareRequirementsFailureReason>(
					subdevices, success, failures);
			}

			List<RDSPDetector> allRDSPDetectors = rlms.SelectMany(rlm => rlm.Detectors.OfType<RDSPDetector>()).ToList();
			// A camera passes if any RD-SP detector on any RLM has an equal serial number; for
			// cameras A and B and one detector naming A, only B is listed.
			List<CameraRecord> camerasMissingRDSPDetector = cameras.Where(
				camera => !allRDSPDetectors.Any(
					detector => detector.CameraSerialNumber == camera.CameraSerialNumber)).ToList();

			if (camerasMissingRDSPDetector.Any())
			{
				success = false;

				failures.Add(new(ERDSPSystemHardwareRequirementsFailureReason.CamerasMissingRDSPDetectors,
					catalogProvider.CurrentCatalog.GetString(
						"The following cameras do not have an associated RD-SP detector: {0}. Check that all RD-SP " +
						"detectors are up-to-date and properly configured with the camera serial number.",
						string.Join(", ",
							camerasMissingRDSPDetector.Select(camera => camera.CameraSerialNumber)))));
			}

			return new(subdevices, success, failures.AsReadOnly());
		}
	}
}
