/*
 * Talks to an instrument over a TCP socket, exchanging text messages that end in one
 * end-of-message character and also fixed-length raw byte replies. Open or OpenAsync builds a
 * fresh TcpClient, limits the connect attempt to Timeout and keeps its NetworkStream, which every
 * later read and write uses. A one-slot semaphore serialises access: the Query methods take it
 * once for a write and its reply, while standalone Read and Write calls take it themselves. Reads
 * poll DataAvailable every 25 ms instead of blocking, so they can check a stopwatch deadline and
 * the cancellation token. A counter of cancelled reads makes later reads discard the replies those
 * cancelled reads never consumed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cybevel.Core.Localization;
using Hardware.Generators.Attributes;
using Hardware.Generators.Common;
using static Hardware.Generators.Common.AsyncMethodType;

namespace Cybevel.Hardware.Connections;

[GenerateSyncMethods]
internal partial class IPConnection: IConnection
{
    /// <summary>
    /// Stores the address as text for connecting and reporting, and creates no socket until Open or
    /// OpenAsync is called. Timeout starts at 10000 ms, and the semaphore admits one holder at a
    /// time.
    /// </summary>
    public IPConnection(IPAddress ipAddress, int port, char endOfMessageCharacter,  ICatalogProvider catalogProvider)
    {
        this.ipAddress = ipAddress.ToString();
        this.port = port;
        this.EndOfMessageCharacter = endOfMessageCharacter;
        this.cancelledReadsQueued = 0;
        this.Timeout = 10000;
        this.Address = ipAddress.ToString();
        this.catalogProvider = catalogProvider;
        this.connectionLock = new SemaphoreSlim(1, 1);

    }
    public char EndOfMessageCharacter { get; private set; }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Milliseconds used for the connect deadline, the socket send and receive timeouts and the
    /// read polling deadline. While the connection is closed only the field changes; the next Open
    /// or OpenAsync applies it to the new client.
    /// </summary>
    public int Timeout
    {
        get {
            return timeout;
        }
        set {
            this.timeout = value;
            if (this.IsOpen) {
                this.client.ReceiveTimeout = this.timeout;
                this.client.SendTimeout = this.timeout;
            }
        }
    }

    public string Address { get; private set; }

    public async Task OpenAsync()
    {
        this.client = new TcpClient {
            ReceiveTimeout = this.Timeout,
            SendTimeout = this.Timeout,
            NoDelay = true
        };
        Task tcpConnectTask = this.client.ConnectAsync(this.ipAddress, this.port);

        // Races the connect against a delay of Timeout ms. With the default 10000 ms, a connect
        // still pending after ten seconds loses, and the client is disposed.
        var firstCompletedTask = await Task.WhenAny(tcpConnectTask, Task.Delay(this.Timeout));

        if (tcpConnectTask != firstCompletedTask) {
            this.client.Dispose();
            throw new TimeoutException(this.catalogProvider.CurrentCatalog.GetString("A timeout occurred connecting to {0}:{1}.", this.ipAddress, this.port));
        } else {
            // Awaiting the finished task rethrows any connect failure, such as a refused
            // connection, before the stream is taken.
            await tcpConnectTask;
            this.stream = this.client.GetStream();
            await Task.Delay(25);
            // Replies owed to reads cancelled on an earlier connection cannot arrive on this new
            // socket, so the count restarts at zero.
            this.cancelledReadsQueued = 0;
            this.IsOpen = true;
        }
    }

    public void Open()
    {

        this.client = new TcpClient {
            ReceiveTimeout = this.timeout,
            SendTimeout = this.timeout,
            NoDelay = true
        };
        var ar = this.client.BeginConnect(ipAddress, this.port, null, null);
        // The wait handle is signalled when the attempt ends, whether it succeeded or failed;
        // EndConnect then rethrows a failed attempt.
        if (!ar.AsyncWaitHandle.WaitOne(this.timeout, true))
        {
            client.Dispose();
            throw new TimeoutException(this.catalogProvider.CurrentCatalog.GetString("A timeout occurred connecting to {0}:{1}.", this.ipAddress, this.port));
        }
        else
        {
            this.client.EndConnect(ar);
            this.stream = this.client.GetStream();
            Thread.Sleep(25); // Needed to ensure the code below works
            this.cancelledReadsQueued = 0;
            this.IsOpen = true;
        }
    }

    /// <summary>
    /// Disposing the client also ends its stream; a later Open creates a new client instead of
    /// reusing this one.
    /// </summary>
    public void Close()
    {
        this.client.Dispose();
        this.IsOpen = false;
    }
    
    [GenerateSyncMethod(Sync)]
    public async Task<string> QueryAsync(string message, CancellationToken cancellationToken = default)
    {
        // The lock is taken once for the pair, and the inner calls get false, because the
        // semaphore is not reentrant and a second wait from the same call would never be granted.
        // Holding it across both calls keeps another caller's write from landing between this
        // write and its reply.
        await connectionLock.WaitAsync();
        try {
            await this.InternalWriteAsync(message, false, cancellationToken);
            return await this.InternalReadAsync(false, cancellationToken);
        }
        finally {
            this.connectionLock.Release();
        }
    }

    [GenerateSyncMethod(Sync)]
    public async Task<IReadOnlyList<byte>> QueryRawAsync(string message, int numberOfBytes, CancellationToken cancellationToken = default)
    {
        await connectionLock.WaitAsync();
        try {
            await this.InternalWriteAsync(message, false, cancellationToken);
            // numberOfBytes counts the payload only; a trailing end-of-message byte, if the device
            // sends one, is stripped by the raw read.
            return await this.InternalReadRawAsync(numberOfBytes, false, cancellationToken);
        }
        finally {
            this.connectionLock.Release();
        }
    }

    [GenerateSyncMethod(Sync)]
    public Task<string> ReadAsync(CancellationToken cancellationToken = default)
    {
        return this.InternalReadAsync(true, cancellationToken);
    }

    [GenerateSyncMethod(Sync)]
    public Task<IReadOnlyList<byte>> ReadRawAsync(int numberOfBytes, CancellationToken cancellationToken = default)
    {
        return this.InternalReadRawAsync(numberOfBytes, true, cancellationToken);
    }

    [GenerateSyncMethod(Sync)]
    public Task WriteAsync(string message, CancellationToken cancellationToken = default)
    {
        return this.InternalWriteAsync(message, true, cancellationToken);
    }

    [GenerateSyncMethod(ExcludePrivate, Sync)]
    private async Task<string> InternalReadAsync(bool lockResource, CancellationToken cancellationToken)
    {
        // The reply is built from chunks of up to 128 bytes, each decoded as UTF-8 and appended
        // until the end-of-message character appears.
        byte[] buffer = new byte[128];
        string response = string.Empty;
        if (lockResource)
        {
            await this.connectionLock.WaitAsync();
        }

        // The stopwatch starts only after the lock is held, so time spent waiting for another
        // caller does not count against the read deadline.
        Stopwatch timeoutStopWatch = new();
        timeoutStopWatch.Start();
        try
        {
            do
            {
                // Reads only when bytes are already buffered, so ReadAsync returns at once instead
                // of blocking past the deadline or ignoring the token.
                if (this.stream.DataAvailable)
                {
                    var readBytes = await this.stream.ReadAsync(buffer, 0, buffer.Length);
                    response += Encoding.UTF8.GetString(buffer, 0, readBytes);
                }
                else
                {
                    // The deadline is the stream's ReadTimeout, which comes from the receive
                    // timeout given to the client from Timeout.
                    if (timeoutStopWatch.ElapsedMilliseconds > this.stream.ReadTimeout)
                    {
                        timeoutStopWatch.Stop();
                        throw new TimeoutException(this.catalogProvider.CurrentCatalog.GetString("Read operation timed out."));
                    }
                    
                    // A cancelled read leaves its reply to arrive later, so it increments the
                    // counter before rethrowing. The token and the deadline are checked only while
                    // no data is waiting.
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        this.cancelledReadsQueued++;
                        throw;
                    }
                    
                    await Task.Delay(25);
                }

                // Discards one complete message per cancelled read from the front of the buffer.
                // Example with end character \n and one cancelled read: OLD\nNEW\n has its first
                // \n at index 3, so the text from index 4 remains, NEW\n, and the counter drops to
                // 0.
                while (this.cancelledReadsQueued > 0)
                {
                    int endMessageCharacterPosition = response.IndexOf(this.EndOfMessageCharacter);
                    // No complete stale message has arrived yet, so reading continues and the
                    // discard is tried again on the next pass.
                    if (endMessageCharacterPosition == -1)
                        break;
                    if (response.Length > endMessageCharacterPosition + 1)
                    {
                        response = response.Substring(endMessageCharacterPosition + 1);
                    }
                    else
                    {
                        response = string.Empty;
                    }
        
                    this.cancelledReadsQueued--;

                }
            }
            while (!response.Contains(this.EndOfMessageCharacter));

            // Drops only the last character of the buffer, which removes the end character when it
            // was the last byte received.
            return response.Substring(0, response.Length-1);
        }
        catch (Exception e)
        {
            // Socket failures arrive wrapped, for example in an IOException whose inner exception
            // is a SocketException. Those mark the connection closed before rethrowing, while
            // timeouts and cancellations leave IsOpen unchanged.
            if (e.InnerException is SocketException)
            {
                this.IsOpen = false;
            }
            throw;
        }
        finally
        {
            if (lockResource)
            {
                this.connectionLock.Release();
            }
        }
    }

    [GenerateSyncMethod(ExcludePrivate, Sync)]
    private async Task<IReadOnlyList<byte>> InternalReadRawAsync(int numberOfBytes, bool lockResource, CancellationToken cancellationToken)
    {
        byte[] buffer = new byte[128];
        List<byte> response = new List<byte>();
        Stopwatch timeoutStopWatch = new Stopwatch();

        if (lockResource)
        {
            await this.connectionLock.WaitAsync();
        }

        timeoutStopWatch.Start();
        try
        {
            do {
                if (this.stream.DataAvailable)
                {
                    var readBytes = await this.stream.ReadAsync(buffer, 0, buffer.Length);
                    response.AddRange(buffer.Take(readBytes));
                }
                else
                {
                    if (timeoutStopWatch.ElapsedMilliseconds > this.stream.ReadTimeout)
                    {
                        timeoutStopWatch.Stop();
                        throw new TimeoutException(this.catalogProvider.CurrentCatalog.GetString("Read operation timed out."));
                    }
                    
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                        this.cancelledReadsQueued++;
                        throw;
                    }
                    
                    await Task.Delay(25);
                }

                // Same discard of stale replies as the text read, matching the end character cast
                // to a byte.
                while (this.cancelledReadsQueued > 0)
                {
                    int endMessageCharacterPosition = response.IndexOf((byte)EndOfMessageCharacter);
                    if (endMessageCharacterPosition == -1)
                        break;
                    if (response.Count > endMessageCharacterPosition + 1) {
                        response.RemoveRange(0, endMessageCharacterPosition + 1);
                    }
                    else {
                        response.Clear();
                    }
        
                    this.cancelledReadsQueued--;

                }
            }
            while (response.Count != numberOfBytes && response.Count != numberOfBytes + 1);

            // Remove the endMessageCharacter completely
            if (response.Count == numberOfBytes + 1)
            {
                // Example with numberOfBytes 4: five bytes received means the end byte came along,
                // so index 4 is removed and four bytes are returned.
                response.RemoveAt(numberOfBytes);
            }

            return response;
        }
        catch (Exception e)
        {
            if (e.InnerException is SocketException)
            {
                this.IsOpen = false;
            }
            throw;
        }
        finally
        {
            if (lockResource)
            {
                this.connectionLock.Release();
            }
        }
    }

    [GenerateSyncMethod(ExcludePrivate, Sync)]
    private async Task InternalWriteAsync(string message, bool lockResource, CancellationToken cancellationToken)
    {
        // Encoded as ASCII, so characters outside that range are sent as '?'. Nothing is appended,
        // so the caller supplies any terminator.
        var buffer = Encoding.ASCII.GetBytes(message);

        // The lock wait sits before the try, so the finally releases only a lock this call
        // actually took.
        if (lockResource)
        {
            await this.connectionLock.WaitAsync();
        }

        try
        {
            await this.stream.WriteAsync(buffer, 0, buffer.Length);
        }
        catch (Exception e)
        {
            if (e.InnerException is SocketException)
            {
                this.IsOpen = false;
            }
            throw;
        }
        finally
        {
            if (lockResource)
            {
                this.connectionLock.Release();
            }
        }
    }

    private readonly string ipAddress;
    private readonly int port;
    /// <summary>
    /// Number of cancelled reads whose replies may still arrive; each later read drops that many
    /// complete messages before returning one.
    /// </summary>
    private int cancelledReadsQueued;
    private int timeout;
    private TcpClient client;
    private NetworkStream stream;
    /// <summary>
    /// One-slot semaphore that keeps a write together with its reply and stops concurrent reads
    /// from splitting the stream between them.
    /// </summary>
    private readonly SemaphoreSlim connectionLock;
    private readonly ICatalogProvider catalogProvider;
}
