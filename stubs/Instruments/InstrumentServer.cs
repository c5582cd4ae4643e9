// Stand-in instruments: serves the network stand-in instruments over TCP on their loopback
// addresses (newline-ended SCPI lines, as IPConnection speaks), one listener per instrument.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Cybevel.Stubs.Instruments;

/// <summary>
/// Serves network stand-in instruments on their loopback address and port (5025). Each line a
/// client sends (ended by <c>\n</c>, a <c>\r</c> before it is ignored) goes to the instrument's
/// <see cref="StandInInstrument.RespondBytes"/>; a reply is sent back followed by <c>\n</c> (a
/// binary block as its bytes alone).
/// Dispose to stop.
/// </summary>
public sealed class InstrumentServer : IDisposable
{
    private readonly List<TcpListener> listeners = new();
    private readonly List<TcpClient> clients = new();
    private readonly CancellationTokenSource stopping = new();

    private InstrumentServer() { }

    /// <summary>The endpoints being served.</summary>
    public IReadOnlyList<IPEndPoint> EndPoints => listeners.Select(listener => (IPEndPoint)listener.LocalEndpoint).ToList();

    /// <summary>
    /// Starts serving the instruments that have an address (by default those of
    /// <see cref="StandInInstruments.Current"/>). Only loopback addresses are accepted.
    /// </summary>
    public static InstrumentServer Start(IEnumerable<StandInInstrument>? instruments = null)
    {
        var server = new InstrumentServer();
        try
        {
            foreach (var instrument in (instruments ?? StandInInstruments.Current).Where(i => i.Definition.Address != null))
            {
                var address = IPAddress.Parse(instrument.Definition.Address!);
                if (!IPAddress.IsLoopback(address))
                    throw new ArgumentException($"Stand-in instruments live on loopback only, not {address}.");

                var listener = new TcpListener(address, instrument.Definition.Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                server.listeners.Add(listener);
                _ = server.AcceptAsync(listener, instrument);
            }
        }
        catch
        {
            server.Dispose();
            throw;
        }

        return server;
    }

    private async Task AcceptAsync(TcpListener listener, StandInInstrument instrument)
    {
        try
        {
            while (!stopping.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(stopping.Token);
                client.NoDelay = true;
                lock (clients)
                    clients.Add(client);
                _ = ServeAsync(client, instrument);
            }
        }
        catch (Exception) when (stopping.IsCancellationRequested)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task ServeAsync(TcpClient client, StandInInstrument instrument)
    {
        var pending = new StringBuilder();
        var buffer = new byte[4096];
        try
        {
            var stream = client.GetStream();
            int read;
            while ((read = await stream.ReadAsync(buffer, stopping.Token)) > 0)
            {
                pending.Append(Encoding.Latin1.GetString(buffer, 0, read));
                int end;
                while ((end = pending.ToString().IndexOf('\n')) >= 0)
                {
                    var line = pending.ToString(0, end);
                    pending.Remove(0, end + 1);
                    var reply = instrument.RespondBytes(line);
                    if (reply != null)
                        await stream.WriteAsync(reply, stopping.Token);
                }
            }
        }
        catch (Exception)
        {
            // The client went away or the server stopped.
        }
        finally
        {
            lock (clients)
                clients.Remove(client);
            client.Dispose();
        }
    }

    /// <summary>Stops listening and closes all connections.</summary>
    public void Dispose()
    {
        stopping.Cancel();
        foreach (var listener in listeners)
            listener.Stop();
        lock (clients)
        {
            foreach (var client in clients)
                client.Dispose();
            clients.Clear();
        }
    }
}
