/*
 * Talks to an instrument through a VISA message-based session opened by resource name, reading raw
 * pages until the end-of-message character appears or a byte count is reached. Async and sync
 * versions of each operation sit side by side and share one semaphore, and Query holds it across
 * its write and read. Every read, write and query first reopens the session if an earlier failure
 * left it marked disconnected. On a VisaException, the operation closes the session, reopens it
 * and runs once more. Blocking VISA reads on the async path run on the thread pool beside a
 * cancellation poller, so a cancelled call still waits for the read to release the session.
 */
using Hardware.Generators.Common;
using Ivi.Visa;
using NGettext;
using Hardware.Generators.Attributes;
using static Hardware.Generators.Common.AsyncMethodType;
using Cybevel.Core.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Connections;

[GenerateSyncMethods]
internal class USBConnection : IConnection
{
    /// <summary>
    /// Only checks that the resource name contains USB; no session opens until Open or OpenAsync is
    /// called, and Timeout starts at 10000 ms.
    /// </summary>
    public USBConnection(string usbVisaResourceName, char endOfMessageCharacter, ICatalogProvider catalogProvider)
    {
        this.catalogProvider = catalogProvider;
        if (!usbVisaResourceName.Contains("USB"))
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("USB connection must be a USB visa resource."));

        this.Timeout = 10000;
        this.Address = usbVisaResourceName;
        this.EndOfMessageCharacter = endOfMessageCharacter;
        this.visaLock = new SemaphoreSlim(1, 1);
    }

    public char EndOfMessageCharacter { get; private set; }
    public string Address { get; private set; }

    /// <summary>
    /// Applied to the live session when the connection is open; otherwise Open and OpenAsync copy
    /// it into the new session after the clear.
    /// </summary>
    public virtual int Timeout
    {
        get {
            return timeout;
        }
        set {
            timeout = value;
            if (this.IsOpen) {
                this.visaSession.TimeoutMilliseconds = this.Timeout;
            }
        }
    }

    public bool IsOpen { get; private set; }
    public void Close()
    {
        InternalClose(true);
    }

    /// <summary>
    /// externalCall separates a user Close, which clears the disconnected flag so nothing reopens
    /// on its own, from the recovery path. The recovery path keeps the flag set so that a failed
    /// reopen is retried by the next operation.
    /// </summary>
    private void InternalClose(bool externalCall)
    {
        this.visaSession?.Dispose();
        this.visaSession = null;
        this.IsOpen = false;

        if (externalCall)
        {
            this.deviceDisconnected = false;
        }
    }

    [GenerateSyncMethod(Async)]
    public Task OpenAsync()
    {
        // Does all its work synchronously and returns a completed task.
        this.visaSession = (IMessageBasedSession)GlobalResourceManager.Open(this.Address);
        // The session does not end reads on the termination character; the read loops look for it
        // themselves, page by page.
        this.visaSession.TerminationCharacterEnabled = false;
        this.visaSession.TerminationCharacter = (byte)this.EndOfMessageCharacter;
        this.visaSession.SynchronizeCallbacks = false;
        this.visaSession.SynchronizeCallbacks = false;

        try {
            // A short 50 ms timeout keeps a clear the device does not support from stalling the
            // open. The finally restores Timeout whether or not the clear succeeded.
            visaSession.TimeoutMilliseconds = 50;
            visaSession.Clear();
        }
        catch (Exception ) {
            // This happens for some instruments that don't support the clear command.
        }
        finally {
            visaSession.TimeoutMilliseconds = this.Timeout;
        }
        
        this.IsOpen = true;
        // Reaching here means the session is usable, so any pending recovery is over.
        this.deviceDisconnected = false;

        return Task.CompletedTask;
    }

    [GenerateSyncMethod(Sync)]
    public async Task<string> QueryAsync(string message, CancellationToken cancellationToken = default)
    {
        // The retry wrapper runs the whole lambda again after a reconnect, so a failed query
        // resends its message as well as reading again.
        return await OperationWithRetryAsync(async () =>
        {
            // Locked here and not in the inner calls, because the semaphore is not reentrant;
            // holding it across both keeps the reply paired with this message.
            await visaLock.WaitAsync();
            try {
                await InternalWriteAsync(message, false, cancellationToken);
                return await InternalReadAsync(false, cancellationToken);
            }
            finally {
                visaLock.Release();
            }
        });
    }

    [GenerateSyncMethod(Sync)]
    public async Task<IReadOnlyList<byte>> QueryRawAsync(string message, int numberOfBytes, CancellationToken cancellationToken = default)
    {
        return await RawOperationWithRetryAsync(async () =>
        {
            await visaLock.WaitAsync();
            try {
                await InternalWriteAsync(message, false, cancellationToken);
                return await InternalReadRawAsync(numberOfBytes, false, cancellationToken);
            }
            finally {
                visaLock.Release();
            }
        });
    }

    [GenerateSyncMethod(Sync)]
    public Task<string> ReadAsync(CancellationToken cancellationToken = default)
    {
        return OperationWithRetryAsync(async () => await InternalReadAsync(true, cancellationToken));
    }

    [GenerateSyncMethod(Sync)]
    public Task<IReadOnlyList<byte>> ReadRawAsync(int numberOfBytes, CancellationToken cancellationToken = default)
    {
        return RawOperationWithRetryAsync(async () => await InternalReadRawAsync(numberOfBytes, true, cancellationToken));
    }

    // Async versions
    private async Task<string> InternalReadAsync(bool lockResource, CancellationToken cancellationToken)
    {
        // Shared with the poller lambda through closure capture; setting it later tells the poller
        // that the read is finished.
        bool readResponse = false;
        if (lockResource)
        {
            await visaLock.WaitAsync();
        }

        // The VISA read blocks, so it runs on the thread pool while a second task polls for
        // cancellation every 25 ms. When cancelled, the method waits for the blocking read to
        // end before it returns, so the read cannot consume a later reply.
        Task<string> readTask;
        Task cancellationTask;
        try {
            readTask = Task.Run(() => InternalSyncRead());

            cancellationTask = Task.Run(async () =>
            {
                while (!readResponse && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(25);
                }
            });

            // After a cancel, the lock is held until the pending read has finished with the
            // session.
            await Task.WhenAny(readTask, cancellationTask);
            // The poller can only finish first when the token is cancelled, so this wait lets the
            // blocking read return before the lock is released. The read's result or failure is
            // then dropped by the cancellation throw below.
            if (!readTask.IsCompleted)
            {
                try { await readTask; } catch (Exception) { }
            }
        }
        finally
        {
            if (lockResource)
            {
                visaLock.Release();
            }
        }

        // A token cancelled during the read wins even if data arrived, and the reply that was read
        // is discarded.
        cancellationToken.ThrowIfCancellationRequested();
        
        // Ends the poller's loop, so the await below returns within about 25 ms.
        readResponse = true;
        await cancellationTask;
        cancellationTask.Dispose();
        
        // Rethrows the read's own exception instead of the AggregateException, so the retry
        // wrapper can catch a VisaException.
        if (readTask.Exception != null)
        {
            throw readTask.Exception.InnerException!;
        }
    
        return readTask.Result;
    }
    
    // Sync versions
    private string InternalRead(bool lockResource)
    {
        if (lockResource)
        {
            visaLock.Wait();
        }

        try {
            return InternalSyncRead();
        }
        finally {
            if (lockResource)
            {
                visaLock.Release();
            }
        }
    }

    /// <summary>
    /// Each RawIO.Read call returns up to pageSize bytes, blocking until data arrives or the
    /// session timeout expires. The pages are decoded as UTF-8 and appended until the end character
    /// appears, and the last character is then dropped.
    /// </summary>
    private string InternalSyncRead()
    {
        string response = String.Empty;

        byte[] buffer;

        do {
            buffer = visaSession.RawIO.Read(pageSize);

            response += Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }
        while (!response.Contains(this.EndOfMessageCharacter));

        return response.Substring(0, response.Length - 1);
    }
    
    // Raw versions
    private async Task<IReadOnlyList<byte>> InternalReadRawAsync(int numberOfBytes, bool lockResource, CancellationToken cancellationToken)
    {
        bool readResponse = false;
        if (lockResource)
        {
            await visaLock.WaitAsync();
        }

        // Same pattern as InternalReadAsync: the blocking raw read runs on the thread pool while a
        // poller watches the token, and the lock stays held until the read ends.
        Task<IReadOnlyList<byte>> readTask;
        Task cancellationTask;
        try {
            readTask = Task.Run(() => InternalSyncReadRaw(numberOfBytes));

            cancellationTask = Task.Run(async () =>
            {
                while (!readResponse && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(25);
                }
            });

            await Task.WhenAny(readTask, cancellationTask);
            if (!readTask.IsCompleted)
            {
                try { await readTask; } catch (Exception) { }
            }
        }
        finally
        {
            if (lockResource)
            {
                visaLock.Release();
            }
        }

        // As in the text read, a cancelled token discards any bytes that were read.
        cancellationToken.ThrowIfCancellationRequested();
        
        readResponse = true;
        await cancellationTask;
        cancellationTask.Dispose();
        
        if (readTask.Exception != null)
        {
            throw readTask.Exception.InnerException!;
        }
    
        return readTask.Result;
    }
    
    private IReadOnlyList<byte> InternalReadRaw(int numberOfBytes, bool lockResource)
    {
        if (lockResource)
        {
            visaLock.Wait();
        }

        try {
            return InternalSyncReadRaw(numberOfBytes);
        }
        finally {
            if (lockResource)
            {
                visaLock.Release();
            }
        }
    }
    
    /// <summary>
    /// Keeps reading pages until at least numberOfBytes have arrived, then returns them all,
    /// including the end byte if it came. With numberOfBytes of zero or less, one read still
    /// happens.
    /// </summary>
    private IReadOnlyList<byte> InternalSyncReadRaw(int numberOfBytes)
    {
        List<byte> response = new();
        
        byte[] buffer;

        do {
            buffer = visaSession.RawIO.Read(pageSize);
            response.AddRange(buffer);
        }
        while (response.Count() < numberOfBytes);

        return response;
    }

    // Write
    [GenerateSyncMethod(Sync)]
    public async Task WriteAsync(string message, CancellationToken cancellationToken = default)
    {
        // Only a VisaException triggers a reconnect and a single resend. An IOTimeoutException on
        // the resend becomes a TimeoutException, and other failures propagate unchanged.
        try {
            await InternalWriteAsync(message, true, cancellationToken);
        }
        catch (VisaException) {
            try {
                await HandleDeviceDisconnectAsync();
                await InternalWriteAsync(message, true, cancellationToken);
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection write operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }

    [GenerateSyncMethod(ExcludePrivate, Sync)]
    private async Task InternalWriteAsync(string message, bool lockResource, CancellationToken cancellationToken)
    {
        if (lockResource)
        {
            // Only the lock wait observes the token; once the lock is held the write cannot be
            // cancelled. The wait sits before the try, so a cancelled wait releases nothing.
            await visaLock.WaitAsync(cancellationToken);
        }

        try {
            // Reopens first if a previous failure left the session marked disconnected.
            await ReinitializeConnectionIfDeviceDisconnectedAsync();
            visaSession.RawIO.Write(message);
        }
        finally {
            if (lockResource)
            {
                visaLock.Release();
            }
        }
    }

    // Others 
    [GenerateSyncMethod(Sync)]
    private async Task<string> OperationWithRetryAsync(Func<Task<string>> operationAsync)
    {
        // The first attempt reopens a session left pending as disconnected. A VisaException from
        // it triggers HandleDeviceDisconnectAsync and one more attempt, whose IOTimeoutException
        // becomes a TimeoutException.
        try {
            await ReinitializeConnectionIfDeviceDisconnectedAsync();
            return await operationAsync();
        }
        catch (VisaException) {
            try {
                await HandleDeviceDisconnectAsync();
                return await operationAsync();
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }

    /// <summary>
    /// Same retry as OperationWithRetryAsync, for byte results.
    /// </summary>
    [GenerateSyncMethod(Sync)]
    private async Task<IReadOnlyList<byte>> RawOperationWithRetryAsync(Func<Task<IReadOnlyList<byte>>> operationAsync)
    {
        try {
            await ReinitializeConnectionIfDeviceDisconnectedAsync();
            return await operationAsync();
        }
        catch (VisaException) {
            try {
                await HandleDeviceDisconnectAsync();
                return await operationAsync();
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }


    [GenerateSyncMethod(Sync)]
    private async Task HandleDeviceDisconnectAsync()
    {
        // The flag is set before reopening so that, if OpenAsync throws, the next operation tries
        // to reopen again.
        this.deviceDisconnected = true;
        if (this.visaSession != null)
        {
            InternalClose(false);
        }
        await OpenAsync();
    }

    [GenerateSyncMethod(Sync)]
    private async Task ReinitializeConnectionIfDeviceDisconnectedAsync()
    {
        // Does nothing unless recovery is pending; a successful open clears the flag.
        if (this.deviceDisconnected)
        {
            await OpenAsync();
        }
    }

    /// <summary>
    /// Sync twin of OpenAsync with the same session setup and clear; the two must stay in step.
    /// </summary>
    public void Open()
    {
        this.visaSession = (IMessageBasedSession)GlobalResourceManager.Open(this.Address);
        this.visaSession.TerminationCharacterEnabled = false;
        this.visaSession.TerminationCharacter = (byte)this.EndOfMessageCharacter;
        this.visaSession.SynchronizeCallbacks = false;
        this.visaSession.SynchronizeCallbacks = false;

        try {
            visaSession.TimeoutMilliseconds = 50;
            visaSession.Clear();
        }
        catch (Exception ) {
            // This happens for some instruments that don't support the clear command.
        }
        finally {
            visaSession.TimeoutMilliseconds = this.Timeout;
        }
        
        this.IsOpen = true;
        this.deviceDisconnected = false;
    }

    public string Query(string message)
    {
        // The sync path has no cancellation; the lock is held across the write and the read as in
        // QueryAsync.
        return OperationWithRetry(() =>
        {
            visaLock.Wait();
            try {
                InternalWrite(message, false);
                return InternalRead(false);
            }
            finally {
                visaLock.Release();
            }
        });
    }

    public IReadOnlyList<byte> QueryRaw(string message, int numberOfBytes)
    {
        return RawOperationWithRetry(() =>
        {
            visaLock.Wait();
            try {
                InternalWrite(message, false);
                return InternalReadRaw(numberOfBytes, false);
            }
            finally {
                visaLock.Release();
            }
        });
    }

    /// <summary>
    /// InternalRead takes the lock itself, and the retry wrapper reopens a disconnected session
    /// first.
    /// </summary>
    public string Read()
    {
        return OperationWithRetry(() => InternalRead(true));
    }

    public IReadOnlyList<byte> ReadRaw(int numberOfBytes)
    {
        return RawOperationWithRetry(() => InternalReadRaw(numberOfBytes, true));
    }
    
    public void Write(string message)
    {
        try {
            // Same single reconnect and resend on a VisaException as WriteAsync.
            InternalWrite(message, true);
        }
        catch (VisaException) {
            try {
                HandleDeviceDisconnect();
                InternalWrite(message, true);
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection write operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }

    private void InternalWrite(string message, bool lockResource)
    {
        if (lockResource)
        {
            visaLock.Wait();
        }

        try {
            // Checks for pending recovery while holding the lock, so no other call uses the
            // session while it is being reopened.
            ReinitializeConnectionIfDeviceDisconnected();
            this.visaSession.RawIO.Write(message);
        }
        finally {
            if (lockResource)
            {
                visaLock.Release();
            }
        }
    }

    /// <summary>
    /// Sync twin of OperationWithRetryAsync: one reconnect and one retry, with a timeout on the
    /// retry turned into a TimeoutException.
    /// </summary>
    private string OperationWithRetry(Func<string> operation)
    {
        try {
            ReinitializeConnectionIfDeviceDisconnected();
            return operation();
        }
        catch (VisaException) {
            try {
                HandleDeviceDisconnect();
                return operation();
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }
    
    private IReadOnlyList<byte> RawOperationWithRetry(Func<IReadOnlyList<byte>> operation)
    {
        try {
            ReinitializeConnectionIfDeviceDisconnected();
            return operation();
        }
        catch (VisaException) {
            try {
                HandleDeviceDisconnect();
                return operation();
            }
            catch (IOTimeoutException exc) {
                throw new TimeoutException("Connection operation timed out.", exc);
            }
            catch (Exception ) {
                throw;
            }
        }
    }
    
    private void HandleDeviceDisconnect()
    {
        // Set before Open so that, if Open throws, the next call reopens again.
        this.deviceDisconnected = true;
        if (this.visaSession != null)
        {
            InternalClose(false);
        }
        Open();
    }

    private void ReinitializeConnectionIfDeviceDisconnected()
    {
        if (this.deviceDisconnected)
        {
            Open();
        }
    }

    /// <summary>
    /// Upper limit in bytes for each RawIO.Read call; a reply longer than this takes several reads.
    /// </summary>
    private const long pageSize = 4096;
    /// <summary>
    /// Null before the first open, after Close, and when a reopen fails before the session is
    /// created.
    /// </summary>
    private IMessageBasedSession? visaSession;
    private int timeout;
    private readonly SemaphoreSlim visaLock;
    private readonly ICatalogProvider catalogProvider;
    /// <summary>
    /// True while a reconnect is pending after a VISA failure; a successful open or a call to Close
    /// clears it.
    /// </summary>
    private bool deviceDisconnected;
}
