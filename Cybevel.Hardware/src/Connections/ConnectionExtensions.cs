using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Connections
{
	/// <summary>
	/// ConnectionExtensions.
	/// </summary>
	[GenerateSyncMethods]
	internal static class ConnectionExtensions
	{
		/// <summary>
		/// Queries the or throw device timeout exception asynchronous.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;System.String&gt;.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		[GenerateSyncMethod]
		public static async Task<string> QueryOrThrowDeviceTimeoutExceptionAsync(this IConnection connection, IDevice device, string message, string timeoutMessage, CancellationToken cancellationToken = default)
		{
			// Only TimeoutException is translated. Cancellation and all other exceptions from the
			// connection propagate unchanged.
			try
			{
				return await connection.QueryAsync(message, cancellationToken);
			}
			catch (TimeoutException ex)
			{
				// When the timeout wraps an inner cause, that cause becomes the inner exception.
				// Otherwise the timeout itself does, so some cause is always attached.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Queries the raw or throw device timeout exception asynchronous.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="numberOfBytes">The number of bytes.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;IReadOnlyList&lt;System.Byte&gt;&gt;.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		[GenerateSyncMethod]
		public static async Task<IReadOnlyList<byte>> QueryRawOrThrowDeviceTimeoutExceptionAsync(this IConnection connection, IDevice device, string message, int numberOfBytes, string timeoutMessage, CancellationToken cancellationToken = default)
		{
			// Only TimeoutException is translated. Other failures, including cancellation, pass
			// through unchanged.
			try
			{
				return await connection.QueryRawAsync(message, numberOfBytes, cancellationToken);
			}
			catch (TimeoutException ex)
			{
				// The same inner-exception rule as the text query applies: the wrapped cause if
				// present, otherwise the timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Writes the or throw device timeout exception asynchronous.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		[GenerateSyncMethod]
		public static async Task WriteOrThrowDeviceTimeoutExceptionAsync(this IConnection connection, IDevice device, string message, string timeoutMessage, CancellationToken cancellationToken = default)
		{
			// A write has no reply, so only a timeout while sending is translated here. Other
			// exceptions propagate as thrown.
			try
			{
				await connection.WriteAsync(message, cancellationToken);
			}
			catch (TimeoutException ex)
			{
				// The device and caller-supplied message identify which instrument and operation
				// timed out.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Reads the or throw device timeout exception asynchronous.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>Task&lt;System.String&gt;.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		[GenerateSyncMethod]
		public static async Task<string> ReadOrThrowDeviceTimeoutExceptionAsync(this IConnection connection, IDevice device, string timeoutMessage, CancellationToken cancellationToken = default)
		{
			// Only TimeoutException is translated. Cancellation through the token surfaces as the
			// connection raises it.
			try
			{
				return await connection.ReadAsync(cancellationToken);
			}
			catch (TimeoutException ex)
			{
				// The inner exception is the timeout's own cause when it has one, otherwise the
				// timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Queries the or throw device timeout exception.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		public static string QueryOrThrowDeviceTimeoutException(this IConnection connection, IDevice device, string message, string timeoutMessage)
		{
			// This synchronous form mirrors the async query. It must translate the same exception
			// type so that callers see identical errors either way.
			try
			{
				return connection.Query(message);
			}
			catch (TimeoutException ex)
			{
				// The inner exception is the wrapped cause if present, otherwise the timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Queries the raw or throw device timeout exception.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="numberOfBytes">The number of bytes.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <returns>IReadOnlyList&lt;System.Byte&gt;.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		public static IReadOnlyList<byte> QueryRawOrThrowDeviceTimeoutException(this IConnection connection, IDevice device, string message, int numberOfBytes, string timeoutMessage)
		{
			// This mirrors the async raw query. Only TimeoutException is translated.
			try
			{
				return connection.QueryRaw(message, numberOfBytes);
			}
			catch (TimeoutException ex)
			{
				// The inner exception is the wrapped cause if present, otherwise the timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Writes the or throw device timeout exception.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="message">The message.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <exception cref="DeviceTimeoutException"></exception>
		public static void WriteOrThrowDeviceTimeoutException(this IConnection connection, IDevice device, string message, string timeoutMessage)
		{
			// This mirrors the async write. Only TimeoutException is translated, and everything
			// else propagates.
			try
			{
				connection.Write(message);
			}
			catch (TimeoutException ex)
			{
				// The inner exception is the wrapped cause if present, otherwise the timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}

		/// <summary>
		/// Reads the or throw device timeout exception.
		/// </summary>
		/// <param name="connection">The connection.</param>
		/// <param name="device">The device.</param>
		/// <param name="timeoutMessage">The timeout message.</param>
		/// <returns>System.String.</returns>
		/// <exception cref="DeviceTimeoutException"></exception>
		public static string ReadOrThrowDeviceTimeoutException(this IConnection connection, IDevice device, string timeoutMessage)
		{
			// This mirrors the async read. Only TimeoutException is translated.
			try
			{
				return connection.Read();
			}
			catch (TimeoutException ex)
			{
				// The inner exception is the wrapped cause if present, otherwise the timeout.
				throw new DeviceTimeoutException(device, timeoutMessage, ex.InnerException ?? ex);
			}
		}
	}
}
