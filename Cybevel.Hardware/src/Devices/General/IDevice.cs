using Hardware.Generators.Attributes;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Base interface for a Cybevel device.
/// </summary>
[GenerateSyncMethods]
public interface IDevice : IDisposable
{
    /// <summary>
    /// Gets the name of the device.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the serial number of the device (eg. "A1234567").
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    string SerialNumber { get; }

    /// <summary>
    /// Gets the firmware version of the device.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    Version FirmwareVersion { get; }

    /// <summary>
    /// Gets the IP address or COM port of the device (eg. "TCPIP::192.168.1.1::1234::SOCKET" or "COM3")
    /// </summary>
    string Address { get; }

    /// <summary>
    /// Gets a value indicating whether the device has been successfully initialized.
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// Attempts to initialize the device, making it ready for use.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Uninitializes the device, closing the connection but not disposing of it (the connection object will still be valid).
    /// </summary>
    void Uninitialize();

    /// <summary>
    /// Gets the timeout value for the device (milliseconds).
    /// </summary>
    ETimeout GetTimeout();

    /// <summary>
    /// Sets the timeout value for the device (milliseconds).
    /// </summary>
    /// <param name="timeout">Value to set.</param>
    void SetTimeout(ETimeout timeout);

    /// <summary>
    /// Resets the device to its default state.
    /// </summary>
    Task ResetAsync();

    /// <summary>
    /// Refreshes the connection to the device.
    /// </summary>
    Task RefreshAsync();

    /// <summary>
    /// Pings the device.
    /// </summary>
    /// <returns>True if device responded to ping request; False if device did not respond.</returns>
    Task<bool> PingAsync();

    /// <summary>
    /// Sends a TMSL qurey to the device.
    /// </summary>
    /// <param name="command">TMSL query to send to the device.</param>
    Task<string> QueryAsync(string command, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a TMSL command to the device.
    /// </summary>
    /// <param name="command">TMSL command to send to the device.</param>
    Task WriteAsync(string command, CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives a response from the device.
    /// </summary>
    /// <returns>String response from the device.</returns>
    Task<string> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Attempts to initialize the device, making it ready for use.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Resets the device to its default state.
    /// </summary>
    void Reset();

    /// <summary>
    /// Refreshes the connection to the device.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Pings the device.
    /// </summary>
    /// <returns>True if device responded to ping request; False if device did not respond.</returns>
    bool Ping();

    /// <summary>
    /// Sends a TMSL qurey to the device.
    /// </summary>
    /// <param name="command">TMSL query to send to the device.</param>
    string Query(string command);

    /// <summary>
    /// Sends a TMSL command to the device.
    /// </summary>
    /// <param name="command">TMSL command to send to the device.</param>
    void Write(string command);

    /// <summary>
    /// Receives a response from the device.
    /// </summary>
    /// <returns>String response from the device.</returns>
    string Read();
}

/// <summary>
/// Base interface for a Cybevel device including information about the model of the device.
/// </summary>
/// <typeparam name="TModelType">The enum type of the model of the device.</typeparam>
public interface IDevice<out TModelType> : IDevice where TModelType : Enum
{
    /// <summary>
    /// Gets the model of the device.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    TModelType Model { get; }
}
