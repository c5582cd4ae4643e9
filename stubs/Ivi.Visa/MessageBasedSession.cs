// Ivi.Visa replacement: a session to one stand-in USB instrument. Each write is a complete
// message (as with USBTMC); replies wait in this session's output buffer until read.
using Cybevel.Stubs.Instruments;

namespace Ivi.Visa;

/// <summary>A message-based session whose far end is a <see cref="StandInInstrument"/>.</summary>
internal sealed class MessageBasedSession : IMessageBasedSession, IMessageBasedRawIO
{
    private readonly StandInInstrument instrument;
    private readonly List<byte> output = new();
    private bool disposed;

    public MessageBasedSession(StandInInstrument instrument) => this.instrument = instrument;

    public bool TerminationCharacterEnabled { get; set; }
    public byte TerminationCharacter { get; set; } = (byte)'\n';
    public bool SynchronizeCallbacks { get; set; }
    public int TimeoutMilliseconds { get; set; } = 2000;
    public IMessageBasedRawIO RawIO => this;

    public void Clear()
    {
        lock (output)
        {
            ThrowIfDisposed();
            output.Clear();
        }
    }

    public void Write(string message)
    {
        ThrowIfDisposed();
        var lines = message.Split('\n');
        foreach (var line in lines)
        {
            if (line.Trim().Length == 0)
                continue;
            // A reply line in UTF-8 with its newline, or a binary block's bytes alone.
            var reply = instrument.RespondBytes(line);
            if (reply == null)
                continue;
            lock (output)
            {
                output.AddRange(reply);
                Monitor.PulseAll(output);
            }
        }
    }

    public byte[] Read(long count)
    {
        lock (output)
        {
            var deadline = Environment.TickCount64 + TimeoutMilliseconds;
            while (output.Count == 0)
            {
                ThrowIfDisposed();
                var left = deadline - Environment.TickCount64;
                if (left <= 0)
                    throw new IOTimeoutException("Timeout expired before operation completed.");
                Monitor.Wait(output, (int)left);
            }

            int length = (int)Math.Min(count, output.Count);
            if (TerminationCharacterEnabled)
            {
                int end = output.IndexOf(TerminationCharacter, 0, length);
                if (end >= 0)
                    length = end + 1;
            }

            var bytes = output.GetRange(0, length).ToArray();
            output.RemoveRange(0, length);
            return bytes;
        }
    }

    public void Dispose()
    {
        lock (output)
        {
            disposed = true;
            Monitor.PulseAll(output);
        }
    }

    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(disposed, this);
}
