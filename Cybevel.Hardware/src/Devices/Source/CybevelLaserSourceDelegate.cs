/*
 * Drives a laser source that has a monitor by sending text commands over a connection on behalf of
 * a parent device, which supplies the name, the wavelength list and the output count. Each working
 * method runs its guard checks through the exception delegate and then sends one
 * newline-terminated query through QueryOrThrowDeviceTimeoutExceptionAsync with a localized
 * timeout message. It then parses the reply and throws UnexpectedDeviceResponseException when
 * parsing or validation fails. The switch index and the switch command template persist between
 * calls and shape every channel command. The identity properties and the initialization, timeout,
 * ping, refresh, reset and raw I/O members throw NotSupportedException.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Source
{
	[GenerateSyncMethods]
	internal partial class CybevelLaserSourceDelegate : ILaserSourceWithMonitor
	{
		/// <summary>
		/// Every device exchange in this class is a single query on this connection that writes a
		/// command and returns the reply text.
		/// </summary>
		private readonly IConnection connection;
		/// <summary>
		/// Supplies the name used in every message and is passed to the connection and exception
		/// types as the owning device; GetActiveLaserAsync reads its Wavelengths and
		/// GetOutputChannelAsync reads its NumberOfOutputs.
		/// </summary>
		private readonly ILaserSource parentDevice;
		/// <summary>
		/// CurrentCatalog is read each time a message is built, not cached, so the catalog current
		/// at that moment is used.
		/// </summary>
		private readonly ICatalogProvider catalogProvider;
		private readonly DeviceExceptionDelegate deviceExceptionDelegate;
		/// <summary>
		/// The only field that changes after construction; SetOutputSwitchIndex writes it and the
		/// channel methods read it when formatting the template.
		/// </summary>
		private int outputSwitchIndex;
		/// <summary>
		/// Kept as the unformatted template; each channel method formats it again with the index
		/// current at call time.
		/// </summary>
		private readonly string outputSwitchCommand;

		/// <summary>
		/// Uses "SW{0}:CLOS" as the switch command template, where {0} receives the output switch
		/// index.
		/// </summary>
		public CybevelLaserSourceDelegate(ILaserSource parentDevice, IConnection connection, ICatalogProvider catalogProvider) : this(parentDevice, connection, "SW{0}:CLOS", catalogProvider)
		{

		}

		/// <summary>
		/// The outputSwitchCommand must be a composite format string with a {0} placeholder for the
		/// switch index; the channel query form is built by appending "?" to it.
		/// </summary>
		public CybevelLaserSourceDelegate(ILaserSource parentDevice, IConnection connection, string outputSwitchCommand, ICatalogProvider catalogProvider)
		{
			this.parentDevice = parentDevice;
			this.connection = connection;
			this.catalogProvider = catalogProvider;
			this.outputSwitchCommand = outputSwitchCommand;
			// Switch index 0 is the default until a caller selects another switch.
			SetOutputSwitchIndex(0);
			// Uninitialized, out-of-range and unsupported checks are raised through this delegate
			// against the parent device, so messages carry the parent's name.
			deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
		}

		/// <summary>
		/// The connection and parent device passed in are not released here.
		/// </summary>
		public void Dispose()
		{
			// Left blank
		}

		/// <summary>
		/// Only stores the index; nothing is sent to the device until the next channel change or
		/// query.
		/// </summary>
		public void SetOutputSwitchIndex(int outputSwitchIndex)
		{
			this.outputSwitchIndex = outputSwitchIndex;
		}

		/// <summary>
		/// These properties throw rather than forward to the parent, so methods in this class read
		/// the parent's own Wavelengths and NumberOfOutputs instead.
		/// </summary>
		public int NumberOfOutputs => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public bool SupportsTurningOffLaser => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public List<int> Wavelengths => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public string Name => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public string SerialNumber => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		public string Address => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		/// <summary>
		/// Initialization state is not kept in this class; each guard asks the exception delegate
		/// built from the parent.
		/// </summary>
		public bool IsInitialized => throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");

		[GenerateSyncMethod]
		public async Task<List<int>> GetWavelengthsAsync(CancellationToken cancellationToken = default)
		{
			// Entries are kept in reply order, and duplicates are kept as received.
			var wavelengths = new List<int>();
			// The check runs before any command is sent, so an uninitialized parent causes no
			// traffic on the connection.
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			// The reply is expected to be a comma-separated list of integers; "1310,1550" yields a
			// list holding 1310 and 1550.
			var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "LAS:INFO?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving supported wavelengths.", parentDevice.Name), cancellationToken);

			// An empty reply splits into one empty element, which fails the parse below, so an
			// empty list is never returned.
			foreach (var wavelengthResponse in response.Split(','))
			{
				// This overload uses the current culture and allows leading and trailing white
				// space, so "1310, 1550" still parses.
				if (!int.TryParse(wavelengthResponse, out var wavelength))
				{
					throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to wavelengths query. Response contains a wavelength that is not a valid number. Received: {1}. Full response: {2}.", parentDevice.Name, wavelengthResponse, response));
				}

				// One bad entry fails the whole query, and no partial list is returned.
				if (wavelength <= 0)
				{
					throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to wavelengths query. All wavelengths must be greater than 0. Received: {1}. Full response:{2}.", parentDevice.Name, wavelengthResponse, response));
				}

				wavelengths.Add(wavelength);
			}

			return wavelengths;
		}

		[GenerateSyncMethod]
		public async Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
		{
			// Initialization is checked before the range, so an uninitialized parent reports that
			// error first, even when the output is also invalid.
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			deviceExceptionDelegate.ThrowExceptionIfOutputChannelOutOfRange(output);
			// With the default template and switch index 0, output 2 sends "SW0:CLOS
			// 2;*OPC;SW0:CLOS?" followed by the newline.
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $"{string.Format(outputSwitchCommand, outputSwitchIndex)} {output};*OPC;{string.Format(outputSwitchCommand, outputSwitchIndex)}?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing output channel.", parentDevice.Name), cancellationToken);

			// The read-back must both parse and equal the requested output; either failure throws.
			if (!int.TryParse(result, out var outputChannel))
			{
				// This message shows the raw reply text; the check below shows the parsed number
				// instead.
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing output channel. Expected: {1}. Received: {2}.", parentDevice.Name, output, result));
			}

			// Requesting output 2 and reading back "3" parses to 3 and throws here; no retry is
			// made.
			if (output != outputChannel)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing output channel. Expected: {1}. Received: {2}.", parentDevice.Name, output, outputChannel));
			}
		}

		/// <summary>
		/// Returns the enabled wavelength as the device reports it after checking it against the
		/// parent's list; a reply of 0 is passed through unchanged.
		/// </summary>
		[GenerateSyncMethod]
		public async Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
		{
			// Builds the list of accepted values used only in the error messages.
			var expectedWavelengths = string.Empty;

			// Reads the parent's Wavelengths property rather than querying the device, so
			// validation uses whatever list the parent holds.
			foreach (var wavelength in parentDevice.Wavelengths)
			{
				// This loop runs before the initialization check, so any exception raised by
				// reading parentDevice.Wavelengths surfaces before the uninitialized error.
				expectedWavelengths += wavelength + ", ";
			}

			expectedWavelengths += ", or 0";

			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "LAS:ENAB?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving active laser.", parentDevice.Name), cancellationToken);

			// With parent wavelengths 1310 and 1550, a reply of "1550" returns 1550, "0" returns
			// 0, and "980" parses but throws below.
			if (!int.TryParse(response, out var result))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to wavelength query. Expected: {1}. Received: {2}.", parentDevice.Name, expectedWavelengths, response));
			}

			// Zero is accepted on its own because it means no laser is enabled and is never among
			// the supported wavelengths, which must all be positive.
			if (result != 0 && false == parentDevice.Wavelengths.Contains(result))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to wavelength query. Expected: {1}. Received: {2}.", parentDevice.Name, expectedWavelengths, result));
			}

			return result;
		}

		/// <summary>
		/// Sends one query naming the output and wavelength and expects two comma-separated numbers
		/// in return, detector power first and then monitor power.
		/// </summary>
		[GenerateSyncMethod]
		public async Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default)
		{
			// All three argument checks run before the query, so invalid input never reaches the
			// instrument.
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			deviceExceptionDelegate.ThrowExceptionIfOutputChannelOutOfRange(output);
			deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
			// For output 1 and wavelength 1310, the line sent is "READ:FACT:POW? 1,1310" followed
			// by the newline.
			var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "READ:FACT:POW? " + output + "," + wavelength + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving factory power.", parentDevice.Name), cancellationToken);
			// A reply of "0.52,0.049" splits into two fields, giving a detector power of 0.52 and
			// a monitor power of 0.049; any other field count throws below.
			var splitResponse = response.Split(',');

			if (splitResponse.Length != 2)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading factory power. Response does not match the \"Detector Power,Monitor Power\" format expected. Received: {1}.", parentDevice.Name, response));
			}

			// Invariant culture keeps "." as the decimal separator regardless of the host's
			// regional settings, where "," would also clash with the field separator.
			if (!double.TryParse(splitResponse[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var detectorPowerResult))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to factory power query. Detector power value is not a valid number. Received: {1}.", parentDevice.Name, splitResponse[0]));
			}

			// NumberStyles.Float accepts a sign, surrounding white space and exponents such as
			// "4.9E-2", but not thousands separators.
			if (!double.TryParse(splitResponse[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var monitorPowerResult))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to factory power query. Detector power value is not a valid number. Received: {1}.", parentDevice.Name, splitResponse[1]));
			}

			// The arguments follow the reply's field order, detector then monitor.
			return new FactoryPowerReading(detectorPowerResult, monitorPowerResult);
		}

		/// <summary>
		/// Reads the channel the device reports for the current switch index; it does not compare
		/// that channel with any earlier request.
		/// </summary>
		[GenerateSyncMethod]
		public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			// Appends "?" to the template before formatting, giving "SW0:CLOS?" with the defaults.
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $"{string.Format(outputSwitchCommand + "?", outputSwitchIndex)}" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving output channel.", parentDevice.Name), cancellationToken);

			// The check uses the current culture and the default integer style, so surrounding
			// white space in the reply is tolerated.
			if (!int.TryParse(result, out var output))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to output channel query. Response is not a valid number. Received: {1}.", parentDevice.Name, result));
			}

			if (output < 0)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to output channel query. Output channel cannot be less than 0. Received: {1}.", parentDevice.Name, output));
			}

			// Accepted replies run from 0 to NumberOfOutputs inclusive; with 4 outputs, replies 0
			// through 4 pass and 5 throws.
			if (output > parentDevice.NumberOfOutputs)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to output channel query. Output channel cannot be greater than the number of outputs. Outputs: {1}. Received: {2}.", parentDevice.Name, parentDevice.NumberOfOutputs, output));
			}

			return output;
		}

		/// <summary>
		/// This method is not async, so the exception is thrown at the call itself rather than
		/// stored in a returned task.
		/// </summary>
		[GenerateSyncMethod]
		public Task InitializeAsync()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		/// <summary>
		/// Timeouts are not configured here; each query passes its own localized timeout message to
		/// QueryOrThrowDeviceTimeoutExceptionAsync instead.
		/// </summary>
		public ETimeout GetTimeout()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		public void SetTimeout(ETimeout timeout)
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		[GenerateSyncMethod]
		public Task<bool> PingAsync()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		/// <summary>
		/// For wavelength 1310 this sends "READ:POW:MON? 1310" and parses the reply with the
		/// invariant culture, so "0.049" reads as 0.049 on any host.
		/// </summary>
		[GenerateSyncMethod]
		public async Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			// Only supported wavelengths are queried; the device is not asked about others.
			deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "READ:POW:MON? " + wavelength + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading monitor power.", parentDevice.Name), cancellationToken);

			if (!double.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out var monitorPower))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to monitor power query. Response is not a valid number. Received: {1}.", parentDevice.Name, result));
			}

			return monitorPower;
		}

		/// <summary>
		/// Like InitializeAsync, this throws at the call itself and not through the returned task.
		/// </summary>
		[GenerateSyncMethod]
		public Task RefreshAsync()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		[GenerateSyncMethod]
		public Task ResetAsync()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		[GenerateSyncMethod]
		public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			// Throws before sending anything when the parent reports that turning the laser off is
			// unsupported.
			deviceExceptionDelegate.ThrowExceptionIfTurningOffLaserNotSupported();
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "LAS:DISAB;*OPC;LAS:ENAB?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning off laser.", parentDevice.Name), cancellationToken);

			// A reply that is not an integer throws here, before the comparison with zero.
			if (!int.TryParse(result, out var laser))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off laser. Expected: 0. Received: {1}.", parentDevice.Name, result));
			}

			if (0 != laser)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on laser. Expected: 0. Received: {1}.", parentDevice.Name, laser));
			}
		}

		/// <summary>
		/// Enables one wavelength and reads the enabled state back in the same query, so no
		/// separate GetActiveLaserAsync call is needed to confirm it.
		/// </summary>
		[GenerateSyncMethod]
		public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
			// For 1550 the line sent is "LAS:ENAB 1550;*OPC;LAS:ENAB?" followed by the newline.
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, "LAS:ENAB " + wavelength + ";*OPC;LAS:ENAB?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out turning on laser.", parentDevice.Name), cancellationToken);

			if (!int.TryParse(result, out var laser))
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on laser. Expected: {1}. Received: {2}.", parentDevice.Name, wavelength, result));
			}

			// The read-back must equal the request exactly; requesting 1550 and reading back
			// "1310" throws.
			if (wavelength != laser)
			{
				throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on laser. Expected: {1}. Received: {2}.", parentDevice.Name, wavelength, laser));
			}
		}

		/// <summary>
		/// Raw command access is not offered here, so only the fixed commands built by the methods
		/// above are sent on the connection.
		/// </summary>
		[GenerateSyncMethod]
		public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		[GenerateSyncMethod]
		public Task WriteAsync(string command, CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}


		/// <summary>
		/// Reading without a preceding query is not offered; every reply here comes from
		/// QueryOrThrowDeviceTimeoutExceptionAsync.
		/// </summary>
		[GenerateSyncMethod]
		public Task<string> ReadAsync(CancellationToken cancellationToken = default)
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}

		/// <summary>
		/// This method throws and does not reset the stored switch index.
		/// </summary>
		public void Uninitialize()
		{
			throw new NotSupportedException("This is not supported for the Cybevel laser source delegate.");
		}
	}
}
