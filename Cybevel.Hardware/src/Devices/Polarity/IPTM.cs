using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Interface for CYBEVEL polarity measurement device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPTM : ICybevelDevice
	{
		/// <summary>
		/// Gets the number of fiber channels associated with the PTM.
		/// </summary>
		int NumberOfChannels { get; }

		/// <summary>
		/// Maps the output polarity (starting from 1) or blue fiber label (starting from 0, connector number)
		/// for each requested input light source channel. A value of -1 or null indicates that the polarity
		/// or blue fiber label was not determined with the PTM.
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="numberOfChannels">The number of input light source channels to map.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The mapped output polarity or blue fiber label for each channel, or null if the output could not be determined.</returns>
		/// <exception cref="System.InvalidOperationException">The PTM meter cannot map the polarity because no RLM is connected.</exception>
		Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default);

		/// <summary>
		/// Turns on VFL mode of the specified channel and turns off all other channels.
		/// </summary>
		/// <param name="channel">The channel of the VFL mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default);

		/// <summary>
		/// Turns on Flashing VFL mode of the specified channel and turns off all other channels.
		/// </summary>
		/// <param name="channel">The channel of the Flashing VFL mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default);

		/// <summary>
		/// Turn off all the laser.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task TurnOffLaserAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Maps the output polarity (starting from 1) or fiber of a blue fiber cable (starting from 0, connector number).
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The mapped output polarity of the given fiber channel or null if the output could not be determined.</returns>
		Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default);

		/// <summary>
		/// Maps the output polarity (starting from 1) or blue fiber label (starting from 0, connector number)
		/// for each requested input light source channel. A value of -1 or null indicates that the polarity
		/// or blue fiber label was not determined with the PTM.
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="numberOfChannels">The number of input light source channels to map.</param>
		/// <returns>The mapped output polarity or blue fiber label for each channel, or null if the output could not be determined.</returns>
		/// <exception cref="System.InvalidOperationException">The PTM meter cannot map the polarity because no RLM is connected.</exception>
		IReadOnlyList<int?> MapPolarity(int numberOfChannels);

		/// <summary>
		/// Turn on VFL mode of the specified channel and turns off all other channels.
		/// </summary>
		/// <param name="channel">The channel of the VFL mode.</param>
		void TurnOnVFLMode(int channel);

		/// <summary>
		/// Turn on Flashing VFL mode of the specified channel and turns off all other channels.
		/// </summary>
		/// <param name="channel">The channel of the Flashing VFL mode.</param>
		void TurnOnFlashingVFLMode(int channel);

		/// <summary>
		/// Turn off all the laser.
		/// </summary>
		void TurnOffLaser();

		/// <summary>
		/// Maps the output polarity (starting from 1) or fiber of a blue fiber cable (starting from 0, connector number).
		/// The operation has a 120 second timeout by default, it may throw an OperationTimeoutException
		/// after 120 seconds if this is exceeded.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <returns>The mapped output polarity of the given fiber channel or null if the output could not be determined.</returns>
		int? MapOutput(int channel);
	}
}
