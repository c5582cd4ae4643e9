using Hardware.Generators.Attributes;
using OpenCvSharp;
using Cybevel.Hardware.Devices.General;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Interface for polarity mapping device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IRDP : IPTM, ICybevelDevice, ICompositeDevice
	{
		/// <summary>
		/// Gets the RDP's wavelength.
		/// Underlying value is measured in nanometers.
		/// </summary>
		int Wavelength { get; }

		/// <summary>
		/// Gets the mapping mode of this RDP device.
		/// </summary>
		/// <returns>The mapping mode.</returns>
		EMappingMode GetMappingMode();

		/// <summary>
		/// Sets the mapping mode of this RDP device.
		/// </summary>
		/// <param name="mappingMode">The mapping mode.</param>
		void SetMappingMode(EMappingMode mappingMode);

		/// <summary>
		/// Gets the mapping sensitivity of the associated camera in use.
		/// </summary>
		/// <returns>The mapping sensitivity.</returns>
		EMappingSensitivity GetMappingSensitivity();

		/// <summary>
		/// Sets the mapping sensitivity of the associated camera in use.
		/// </summary>
		/// <param name="mappingSensitivity">The mapping sensitivity.</param>
		void SetMappingSensitivity(EMappingSensitivity mappingSensitivity);

		/// <summary>
		/// Gets the associated camera mode.
		/// </summary>
		/// <returns>The camera mode.</returns>
		ECameraMode GetCameraMode();

		/// <summary>
		/// Sets the associated camera mode.
		/// </summary>
		/// <param name="cameraMode">The camera mode.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetCameraModeAsync(ECameraMode cameraMode);

		/// <summary>
		/// Gets the current custom camera settings.
		/// </summary>
		/// <returns>The camera settings.</returns>
		LegacyCustomCameraSettings GetCustomCameraSettings();

		/// <summary>
		/// Sets the custom camera settings.
		/// </summary>
		/// <param name="gain">The gain.</param>
		/// <param name="exposure">The exposure.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetCustomCameraSettingsAsync(int gain, int exposure);

		/// <summary>
		/// Gets the current VFL loss compensation input power value.
		/// This operation also has an effect on the result of <see cref="GetCameraMode"/>.
		/// </summary>
		/// <returns>The loss compensation input power.</returns>
		int GetLossCompensation();

		/// <summary>
		/// Sets the VFL loss compensation input power value.
		/// This operation also has an effect on the result of <see cref="GetCameraMode"/>.
		/// </summary>
		/// <param name="inputPower">The input power</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetLossCompensationAsync(int inputPower);

		/// <summary>
		/// Returns whether polarity mapping is currently in progress.
		/// </summary>
		/// <returns>Whether polarity mapping is currently in progress.</returns>
		bool GetMappingInProgress();

		/// <summary>
		/// Starts measuring polarity for the specified number of channels.
		/// </summary>
		/// <remarks>
		/// If mapping a cable with more than one MPO or duplex connector then see also
		/// <see cref="StartMappingPolarity(IEnumerable{CableInformation})"/>.
		/// </remarks>
		/// <param name="numberOfChannels">The number of channels.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task StartMappingPolarityAsync(int numberOfChannels);

		/// <summary>
		/// Starts measuring polarity for mapping a cable with more than one MPO or duplex connector, one for each cable segment,
		/// if the <see cref="GetMappingMode"/> property is set to <see cref="EMappingMode.MPO"/> or <see cref="EMappingMode.Duplex"/>
		/// respectively for which the cable is defined using <see cref="CableInformation"/>.
		/// </summary>
		/// <remarks>
		/// If mapping a cable with one MPO connector or duplex connector then see also
		/// <see cref="StartMappingPolarity(int)"/>
		/// </remarks>
		/// <param name="cables">The cables information.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables);

		/// <summary>
		/// Ends measuring polarity.
		/// </summary>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task EndMappingPolarityAsync();

		/// <summary>
		/// Clear collected output mapping data.
		/// </summary>
		void ClearOutputMappingData();

		/// <summary>
		/// Returns a value indicating whether output mapping data has been collected for the specified channel.
		/// </summary>
		/// <param name="channel">The channel (starting from 0).</param>
		bool GetOutputMappingDataCollected(int channel);

		/// <summary>
		/// Returns a value indicating whether output mapping data has been collected for the specified channel.
		/// </summary>
		/// <param name="cable">The cable (starting from 0).</param>
		/// <param name="fiber">The fiber (starting from 0).</param>
		bool GetOutputMappingDataCollected(int cable, int fiber);

		/// <summary>
		/// Returns the images related to the input mapping data collected for the specified channel.
		/// </summary>
		/// <param name="channel">The channel (starting from 0).</param>
		IReadOnlyList<Mat> GetOutputMappingImages(int channel);

		/// <summary>
		/// Returns the images related to the input and fiber indexes mapping data collected for the specified channel.
		/// </summary>
		/// <param name="cable">The cable (starting from 0).</param>
		/// <param name="fiber">The fiber (starting from 0).</param>
		IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber);

		/// <summary>
		/// Collects output mapping data for the specified channel.
		/// </summary>
		/// <param name="channel">The channel (starting from 0).</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>A task representing the asynchronous operation, whether mapping data has been collected for the specified channel is contained in the result.</returns>
		Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default);

		/// <summary>
		/// Collects output mapping data with input and fiber indexes for the specified cable channel.
		/// <remarks>Used when mapping a cable with more than one MPO or duplex connector specified using <see cref="StartMappingPolarityAsync(IEnumerable{CableInformation})"/>,
		/// <see cref="EMappingMode.MPO"/> or <see cref="EMappingMode.Duplex"/> depending if is a MPO or duplex cable.</remarks>
		/// </summary>
		/// <param name="cable">The cable (starting from 0).</param>
		/// <param name="fiber">The fiber (starting from 0).</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>A task representing the asynchronous operation, whether mapping data has been collected for the specified channel is contained in the result.</returns>
		Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default);

		/// <summary>
		/// Checks the mapping data and returns mapped outputs per input (>= 1).
		/// Returns null in result values where polarity could not be determined where
		/// if it's -1, the device couldn't detect a laser, either received too low power,
		/// couldn't resolve readings or saturated.
		/// Returns -1 if a polarity could not be detected.
		/// </summary>
		/// <param name="expectedMapping">The expected polarity mapping which the device will use to choose a threshold to try to force resolve an unresolveable polarity, and if the unresolved polarity mapping
		/// does not match then -1, null or 0 may be assinged to that input instead to indicate an unresolveable input.</param>
		IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?> expectedMapping = null);

		/// <summary>
		/// Checks the mapping data and returns mapped outputs per input (>= 1).
		/// Returns null in result values where polarity could not be determined where
		/// if it's -1, the device couldn't detect a laser, either received too low power,
		/// couldn't resolve readings or saturated.
		/// Returns -1 if a polarity could not be detected.
		/// </summary>
		/// <param name="cable">The cable (starting from 0).</param>
		/// <param name="expectedMapping">The expected polarity mapping which the device will use to choose a threshold to try to force resolve an unresolveable polarity, and if the unresolved polarity mapping
		/// does not match then -1, null or 0 may be assinged to that input instead to indicate an unresolveable input.</param>
		IReadOnlyList<int?> ProcessMappingData(int cable, IEnumerable<int?> expectedMapping = null);

		/// <summary>
		/// Maps the output polarity (starting from 1) for each requested input light source channel.
		/// Returns null in result values where polarity could not be determined where
		/// if it's -1, the device couldn't detect a laser, either received too low power,
		/// couldn't resolve readings or saturated.
		/// </summary>
		/// <param name="numberOfChannels">The number of input light source channels to map.</param>
		/// <param name="expectedMapping">The expected polarity mapping which the device will use to choose a threshold to try to force resolve an unresolveable polarity, and if the unresolved polarity mapping
		/// does not match then -1, null or 0 may be assinged to that input instead to indicate an unresolveable input.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>The mapped output polarity for each channel, or polarity -1 if a polarity could not be detected.</returns>
		/// <exception cref="System.InvalidOperationException">The RDP meter cannot map the polarity because no RLM or a PM is associated.</exception>
		Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the associated camera mode.
		/// </summary>
		/// <param name="cameraMode">The camera mode.</param>
		void SetCameraMode(ECameraMode cameraMode);

		/// <summary>
		/// Sets the custom camera settings.
		/// </summary>
		/// <param name="gain">The gain.</param>
		/// <param name="exposure">The exposure.</param>
		void SetCustomCameraSettings(int gain, int exposure);

		/// <summary>
		/// Sets the VFL loss compensation input power value.
		/// This operation also has an effect on the result of <see cref="GetCameraMode"/>.
		/// </summary>
		/// <param name="inputPower">The input power</param>
		void SetLossCompensation(int inputPower);

		/// <summary>
		/// Starts measuring polarity for the specified number of channels.
		/// </summary>
		/// <remarks>
		/// If mapping a cable with more than one MPO or duplex connector then see also
		/// <see cref="StartMappingPolarity(IEnumerable{CableInformation})"/>.
		/// </remarks>
		/// <param name="numberOfChannels">The number of channels.</param>
		void StartMappingPolarity(int numberOfChannels);

		/// <summary>
		/// Starts measuring polarity for mapping a cable with more than one MPO or duplex connector, one for each cable segment,
		/// if the <see cref="GetMappingMode"/> property is set to <see cref="EMappingMode.MPO"/> or <see cref="EMappingMode.Duplex"/>
		/// respectively for which the cable is defined using <see cref="CableInformation"/>.
		/// </summary>
		/// <remarks>
		/// If mapping a cable with one MPO connector or duplex connector then see also
		/// <see cref="StartMappingPolarity(int)"/>
		/// </remarks>
		/// <param name="cables">The cables information.</param>
		void StartMappingPolarity(IEnumerable<CableInformation> cables);

		/// <summary>
		/// Ends measuring polarity.
		/// </summary>
		void EndMappingPolarity();

		/// <summary>
		/// Collects output mapping data for the specified channel.
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="channel">The channel (starting from 0).</param>
		/// <returns>Whether mapping data has been collected for the specified channel.</returns>
		bool CollectOutputMappingData(int channel);

		/// <summary>
		/// Collects output mapping data with input and fiber indexes for the specified cable channel.
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// <remarks>Used when mapping a cable with more than one MPO or duplex connector specified using <see cref="StartMappingPolarity(IEnumerable{CableInformation})"/>,
		/// <see cref="EMappingMode.MPO"/> or <see cref="EMappingMode.Duplex"/> depending if is a MPO or duplex cable.</remarks>
		/// </summary>
		/// <param name="cable">The cable (starting from 0).</param>
		/// <param name="fiber">The fiber (starting from 0).</param>
		/// <returns>Whether mapping data has been collected for the specified channel.</returns>
		bool CollectOutputMappingData(int cable, int fiber);

		/// <summary>
		/// Maps the output polarity (starting from 1) for each requested input light source channel.
		/// Returns null in result values where polarity could not be determined where
		/// if it's -1, the device couldn't detect a laser, either received too low power,
		/// couldn't resolve readings or saturated.
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="numberOfChannels">The number of input light source channels to map.</param>
		/// <param name="expectedMapping">The expected polarity mapping which the device will use to choose a threshold to try to force resolve an unresolveable polarity, and if the unresolved polarity mapping
		/// does not match then -1, null or 0 may be assinged to that input instead to indicate an unresolveable input.</param>
		/// <returns>The mapped output polarity for each channel, or polarity -1 if a polarity could not be detected.</returns>
		/// <exception cref="System.InvalidOperationException">The RDP meter cannot map the polarity because no RLM or a PM is associated.</exception>
		IReadOnlyList<int?> MapPolarity(int numberOfChannels, IEnumerable<int?> expectedMapping);
	}
}
