// TIS.Imaging replacement: the sink that snaps single frames from live video, the frame buffer it
// returns, and the SDK's exception.
using OpenCvSharp;

namespace TIS.Imaging;

/// <summary>Takes single frames from the live video of the control it is the <see cref="ICImagingControl.Sink"/> of.</summary>
public class FrameSnapSink : IDisposable
{
    internal ICImagingControl? Control { get; set; }

    /// <summary>
    /// The next frame of the running live video; <see cref="ICException"/> when no live video runs.
    /// The stand-in camera has a frame at once, so the timeout is never reached.
    /// </summary>
    public IFrameQueueBuffer SnapSingle(TimeSpan timeout)
    {
        if (Control == null)
            throw new ICException("The sink is not attached to an imaging control.");
        return Control.SnapFrame();
    }

    /// <summary>Detaches the sink.</summary>
    public void Dispose()
    {
        Control = null;
        GC.SuppressFinalize(this);
    }
}

/// <summary>One frame; its pixels stay valid until it is disposed.</summary>
public interface IFrameQueueBuffer : IDisposable
{
    /// <summary>Address of the first pixel: 1920x1080 8-bit grey pixels, row by row.</summary>
    IntPtr GetIntPtr();
}

internal sealed class FrameQueueBuffer(Mat frame) : IFrameQueueBuffer
{
    public IntPtr GetIntPtr() => frame.Data;

    public void Dispose() => frame.Dispose();
}

/// <summary>A camera or imaging failure.</summary>
public class ICException(string message) : Exception(message);
