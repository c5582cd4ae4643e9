using Hardware.Generators.Attributes;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Cybevel.Hardware.Connections;

/// <summary>
/// The GenerateSyncMethods attribute marks this interface for generation of its blocking members.
/// </summary>
[GenerateSyncMethods]
internal interface IConnection
{
    string Address { get; }

    bool IsOpen { get; }

    int Timeout { get; set; }

    /// <summary>
    /// The character that ends each message on the wire.
    /// </summary>
    char EndOfMessageCharacter { get; }

    /// <summary>
    /// Opens the connection to the device.
    /// </summary>
    Task OpenAsync();

    /// <summary>
    /// Closes the connection to the device.
    /// </summary>
    void Close();

    /// <summary>
    /// Sends a command to the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    Task WriteAsync(string message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives a response from the device.
    /// </summary>
    /// <returns>String response from the device.</returns>
    Task<string> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives the specified number of bytes from the device.
    /// </summary>
    /// <param name="numberOfBytes">Number of bytes to return.</param>
    /// <returns>Raw bytes from the device.</returns>
    Task<IReadOnlyList<byte>> ReadRawAsync(int numberOfBytes, CancellationToken cancellationToken = default);

    /// <summary>
    /// Simultaneously sends a command to the device and receives a response from the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    /// <returns>String response from the device.</returns>
    Task<string> QueryAsync(string message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Simultaneously sends a command to the device and receives the specified number of bytes from the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    /// <param name="numberOfBytes">Number of bytes to return.</param>
    /// <returns>Raw bytes from the device.</returns>
    Task<IReadOnlyList<byte>> QueryRawAsync(string message, int numberOfBytes, CancellationToken cancellationToken = default);

    /// <summary>
    /// Opens the connection to the device.
    /// </summary>
    void Open();

    /// <summary>
    /// Sends a command to the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    void Write(string message);

    /// <summary>
    /// Receives a response from the device.
    /// </summary>
    /// <returns>String response from the device.</returns>
    string Read();

    /// <summary>
    /// Receives the specified number of bytes from the device.
    /// </summary>
    /// <param name="numberOfBytes">Number of bytes to return.</param>
    /// <returns>Raw bytes from the device.</returns>
    IReadOnlyList<byte> ReadRaw(int numberOfBytes);

    /// <summary>
    /// Simultaneously sends a command to the device and receives a response from the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    /// <returns>String response from the device.</returns>
    string Query(string message);

    /// <summary>
    /// Simultaneously sends a command to the device and receives the specified number of bytes from the device.
    /// </summary>
    /// <param name="message">Command to send to the device.</param>
    /// <param name="numberOfBytes">Number of bytes to return.</param>
    /// <returns>Raw bytes from the device.</returns>
    IReadOnlyList<byte> QueryRaw(string message, int numberOfBytes);
}
