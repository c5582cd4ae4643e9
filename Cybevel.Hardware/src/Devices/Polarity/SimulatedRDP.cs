/*
 * Simulates an RD-P polarity device as a composite device, forwarding nearly all configuration,
 * mapping, camera, laser and output-data calls to a SimulatedRDPDelegate built over the injected
 * RD-P core. The constructor derives a serial number, then sets a failure chance of zero and an
 * identity polarity mapping with one entry per core channel. Initialize and its async form mark
 * the device as initializing, run the delegate's initialization, and settle the flags whether it
 * succeeds or throws, while Refresh requires prior initialization. Model and NumberOfChannels
 * refuse to answer until the device is initialized, except NumberOfChannels during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using OpenCvSharp;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;

namespace Cybevel.Hardware.Devices.Polarity
{
	[GenerateSyncMethods]
	public class SimulatedRDP : CompositeCybevelDevice, ISimulatedRDP
	{
		readonly IRDPCore rdpCore;

		readonly SimulatedRDPDelegate simulatedRDPDelegate;

		readonly DeviceExceptionDelegate deviceExceptionDelegate;

		/// <summary>
		/// True only while the constructor runs, so NumberOfChannels can be read to build the
		/// default mapping before the device has been initialized.
		/// </summary>
		readonly bool creatingDevice;

		internal SimulatedRDP(IEnumerable<IDevice>? subdevices, IRDPCore rdpCore, ICatalogProvider catalogProvider)
			: base(subdevices, catalogProvider)
		{
			// The first subdevice's serial becomes the suffix, so "ABC" gives "SRD-PABC"; with no
			// subdevices a random file name with its dot removed is used, giving "SRD-P-External-"
			// followed by eleven random characters.
			string serialNumberSuffix = Subdevices.Count > 0 ?
				Subdevices[0].SerialNumber : "-External-" + Path.GetRandomFileName().Replace(".", "");
			SerialNumber = "SRD-P" + serialNumberSuffix;

			this.rdpCore = rdpCore;
			creatingDevice = true;
			deviceExceptionDelegate = new(this, catalogProvider);
			// The Configure calls at the end of the constructor forward to simulatedRDPDelegate,
			// so it must be created before them.
			simulatedRDPDelegate = new(this, rdpCore, catalogProvider);

			List<int?> mapping = [];

			// Builds a 1-based identity mapping: with four channels the list is [1, 2, 3, 4].
			for (int i = 1; i <= NumberOfChannels; i++)
			{
				mapping.Add(i);
			}

			// From here on, NumberOfChannels throws while the device is uninitialized, as any
			// later caller would see.
			creatingDevice = false;

			ConfigureFailureChance(0);
			ConfigureMapping(mapping);
		}

		public override string Name => "RD-P";

		public ERDPModel Model
		{
			get
			{
				deviceExceptionDelegate.ThrowExceptionIfUninitialized();

				// Returns a fixed model once initialized; neither the core nor any hardware is
				// queried.
				return ERDPModel.RDP100; // fake RD-P model
			}
		}

		public int NumberOfChannels
		{
			get
			{
				// Outside construction the channel count is only available after initialization;
				// the value itself always comes from the core.
				if (!creatingDevice)
				{
					deviceExceptionDelegate.ThrowExceptionIfUninitialized();
				}

				return rdpCore.NumberOfChannels;
			}
		}

		public int Wavelength => simulatedRDPDelegate.Wavelength;

		/// <summary>
		/// These explicit interface members are reached only through an IInternalRDP reference and
		/// return the delegate's flags.
		/// </summary>
		bool IInternalRDP.SegmentedMappingInProgress => ((IInternalRDP)simulatedRDPDelegate).SegmentedMappingInProgress;

		bool IInternalRDP.MultiCableMappingInProgress =>
			((IInternalRDP)simulatedRDPDelegate).MultiCableMappingInProgress;

		public IReadOnlyList<int?> PolarityMapping => simulatedRDPDelegate.PolarityMapping;

		public IReadOnlyList<IReadOnlyList<int?>> PolarityMappings => simulatedRDPDelegate.PolarityMappings;

		public int FailureChance => simulatedRDPDelegate.FailureChance;

		public void ConfigureFailureChance(int failureChance)
		{
			simulatedRDPDelegate.ConfigureFailureChance(failureChance);
		}

		public void ConfigureMapping(
			IEnumerable<int?> mapping)
		{
			simulatedRDPDelegate.ConfigureMapping(mapping);
		}

		public void ConfigureMappings(
			IEnumerable<IEnumerable<int?>> mappings)
		{
			simulatedRDPDelegate.ConfigureMappings(mappings);
		}

		[GenerateSyncMethod]
		public override async Task InitializeAsync()
		{
			// The base initialization runs outside the try block, so if it throws, the flags here
			// are left unchanged.
			await base.InitializeAsync();

			IsInitializing = true;

			// On failure both flags are reset before rethrowing, so a failed attempt leaves the
			// device neither initialized nor initializing.
			try
			{
				await simulatedRDPDelegate.InitializeAsync();
				IsInitialized = true;
				IsInitializing = false;
			}
			catch (Exception)
			{
				IsInitialized = false;
				IsInitializing = false;

				throw;
			}
		}

		[GenerateSyncMethod]
		public override async Task RefreshAsync()
		{
			await base.RefreshAsync();
			// The base refresh runs before the initialization check, so it executes even on an
			// uninitialized device, which then throws here.
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			await simulatedRDPDelegate.RefreshAsync();
			// IsInitialized is set only when the delegate refresh returns without throwing.
			IsInitialized = true;
		}

		/// <summary>
		/// The mapping-mode, sensitivity and camera accessors keep no state in this class; the
		/// values live in simulatedRDPDelegate.
		/// </summary>
		public EMappingMode GetMappingMode()
		{
			return simulatedRDPDelegate.GetMappingMode();
		}

		public void SetMappingMode(EMappingMode mappingMode)
		{
			simulatedRDPDelegate.SetMappingMode(mappingMode);
		}

		public EMappingSensitivity GetMappingSensitivity()
		{
			return simulatedRDPDelegate.GetMappingSensitivity();
		}

		public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity)
		{
			simulatedRDPDelegate.SetMappingSensitivity(mappingSensitivity);
		}

		public bool GetMappingInProgress()
		{
			return simulatedRDPDelegate.GetMappingInProgress();
		}

		public ECameraMode GetCameraMode()
		{
			return simulatedRDPDelegate.GetCameraMode();
		}

		[GenerateSyncMethod]
		public Task SetCameraModeAsync(ECameraMode cameraMode)
		{
			return simulatedRDPDelegate.SetCameraModeAsync(cameraMode);
		}

		public LegacyCustomCameraSettings GetCustomCameraSettings()
		{
			return simulatedRDPDelegate.GetCustomCameraSettings();
		}

		[GenerateSyncMethod]
		public Task SetCustomCameraSettingsAsync(
			int gain,
			int exposure)
		{
			return simulatedRDPDelegate.SetCustomCameraSettingsAsync(gain, exposure);
		}

		public int GetLossCompensation()
		{
			return simulatedRDPDelegate.GetLossCompensation();
		}

		[GenerateSyncMethod]
		public Task SetLossCompensationAsync(
			int inputPower)
		{
			return simulatedRDPDelegate.SetLossCompensationAsync(inputPower);
		}

		/// <summary>
		/// The channel and cancellation token pass through unchanged; the mapped output or null
		/// comes from the delegate.
		/// </summary>
		[GenerateSyncMethod]
		public Task<int?> MapOutputAsync(
			int channel,
			CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.MapOutputAsync(channel, cancellationToken);
		}

		[GenerateSyncMethod]
		public Task<IReadOnlyList<int?>> MapPolarityAsync(
			int numberOfChannels,
			CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);
		}

		[GenerateSyncMethod]
		public Task<IReadOnlyList<int?>> MapPolarityAsync(
			int numberOfChannels,
			IEnumerable<int?> expectedMapping,
			CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.MapPolarityAsync(numberOfChannels, expectedMapping, cancellationToken);
		}

		[GenerateSyncMethod]
		public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.TurnOffLaserAsync(cancellationToken);
		}

		[GenerateSyncMethod]
		public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.TurnOnFlashingVFLModeAsync(channel, cancellationToken);
		}

		[GenerateSyncMethod]
		public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.TurnOnVFLModeAsync(channel, cancellationToken);
		}

		/// <summary>
		/// Output mapping data is addressed either by a single channel or by a cable and fiber
		/// pair; both forms go to the delegate.
		/// </summary>
		public void ClearOutputMappingData()
		{
			simulatedRDPDelegate.ClearOutputMappingData();
		}

		public bool GetOutputMappingDataCollected(int channel)
		{
			return simulatedRDPDelegate.GetOutputMappingDataCollected(channel);
		}

		public bool GetOutputMappingDataCollected(int cable, int fiber)
		{
			return simulatedRDPDelegate.GetOutputMappingDataCollected(cable, fiber);
		}

		public IReadOnlyList<Mat> GetOutputMappingImages(int channel)
		{
			return simulatedRDPDelegate.GetOutputMappingImages(channel);
		}

		public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber)
		{
			return simulatedRDPDelegate.GetOutputMappingImages(cable, fiber);
		}

		[GenerateSyncMethod]
		public Task<bool> CollectOutputMappingDataAsync(
			int channel,
			CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.CollectOutputMappingDataAsync(channel, cancellationToken);
		}

		[GenerateSyncMethod]
		public Task<bool> CollectOutputMappingDataAsync(
			int cable,
			int fiber,
			CancellationToken cancellationToken = default)
		{
			return simulatedRDPDelegate.CollectOutputMappingDataAsync(cable, fiber, cancellationToken);
		}

		/// <summary>
		/// The start, collect, process and end mapping calls keep no mapping state in this class;
		/// everything they share is held by the delegate.
		/// </summary>
		[GenerateSyncMethod]
		public Task StartMappingPolarityAsync(int numberOfChannels)
		{
			return simulatedRDPDelegate.StartMappingPolarityAsync(numberOfChannels);
		}

		[GenerateSyncMethod]
		public Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables)
		{
			return simulatedRDPDelegate.StartMappingPolarityAsync(cables);
		}

		[GenerateSyncMethod]
		public Task EndMappingPolarityAsync()
		{
			return simulatedRDPDelegate.EndMappingPolarityAsync();
		}

		public IReadOnlyList<int?> ProcessMappingData(
			IEnumerable<int?> expectedMapping)
		{
			return simulatedRDPDelegate.ProcessMappingData(expectedMapping);
		}

		public IReadOnlyList<int?> ProcessMappingData(
			int cable,
			IEnumerable<int?> expectedMapping)
		{
			return simulatedRDPDelegate.ProcessMappingData(cable, expectedMapping);
		}

		#region Device method implementations

		/// <summary>
		/// Synchronous counterpart of InitializeAsync with the same flag handling: IsInitializing
		/// while the delegate runs, then IsInitialized true on success or both flags false before
		/// rethrowing.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			IsInitializing = true;

			try
			{
				simulatedRDPDelegate.Initialize();
				IsInitialized = true;
				IsInitializing = false;
			}
			catch (Exception)
			{
				IsInitialized = false;
				IsInitializing = false;
				throw;
			}
		}

		/// <summary>
		/// Follows the same order as RefreshAsync: base refresh, initialization check, delegate
		/// refresh, then IsInitialized set.
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			simulatedRDPDelegate.Refresh();

			IsInitialized = true;
		}

		public void SetCameraMode(ECameraMode cameraMode)
		{
			simulatedRDPDelegate.SetCameraMode(cameraMode);
		}

		public void SetCustomCameraSettings(
			int gain,
			int exposure)
		{
			simulatedRDPDelegate.SetCustomCameraSettings(gain, exposure);
		}

		public void SetLossCompensation(
			int inputPower)
		{
			simulatedRDPDelegate.SetLossCompensation(inputPower);
		}

		/// <summary>
		/// The synchronous forms from here down forward to the delegate's synchronous methods and
		/// take no cancellation token.
		/// </summary>
		public int? MapOutput(
			int channel)
		{
			return simulatedRDPDelegate.MapOutput(channel);
		}

		public IReadOnlyList<int?> MapPolarity(
			int numberOfChannels)
		{
			return simulatedRDPDelegate.MapPolarity(numberOfChannels);
		}

		public IReadOnlyList<int?> MapPolarity(
			int numberOfChannels,
			IEnumerable<int?> expectedMapping)
		{
			return simulatedRDPDelegate.MapPolarity(numberOfChannels, expectedMapping);
		}

		public void TurnOffLaser()
		{
			simulatedRDPDelegate.TurnOffLaser();
		}

		public void TurnOnFlashingVFLMode(int channel)
		{
			simulatedRDPDelegate.TurnOnFlashingVFLMode(channel);
		}

		public void TurnOnVFLMode(int channel)
		{
			simulatedRDPDelegate.TurnOnVFLMode(channel);
		}

		public bool CollectOutputMappingData(
			int channel)
		{
			return simulatedRDPDelegate.CollectOutputMappingData(channel);
		}

		public bool CollectOutputMappingData(
			int cable,
			int fiber)
		{
			return simulatedRDPDelegate.CollectOutputMappingData(cable, fiber);
		}

		public void StartMappingPolarity(
			int numberOfChannels)
		{
			simulatedRDPDelegate.StartMappingPolarity(numberOfChannels);
		}

		public void StartMappingPolarity(IEnumerable<CableInformation> cables)
		{
			simulatedRDPDelegate.StartMappingPolarity(cables);
		}

		/// <summary>
		/// Forwards to the delegate; no flags or fields of this class change.
		/// </summary>
		public void EndMappingPolarity()
		{
			simulatedRDPDelegate.EndMappingPolarity();
		}

		#endregion Device method implementations
	}
}
