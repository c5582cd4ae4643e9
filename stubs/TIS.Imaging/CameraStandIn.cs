// TIS.Imaging replacement: the stand-in camera. Which cameras exist, and the frames they show
// (image files named by the TIS_IMAGING_FRAMES environment variable; a dark frame without it).
using OpenCvSharp;

namespace TIS.Imaging;

/// <summary>
/// The stand-in camera: one camera, named as the RD-P camera is ("DMM 37UX178-ML"), that shows
/// 1920x1080 8-bit grey frames.
/// </summary>
/// <remarks>
/// The frames are the image files listed in the environment variable <c>TIS_IMAGING_FRAMES</c>,
/// separated by <see cref="Path.PathSeparator"/> (<c>:</c> on Linux, <c>;</c> on Windows), read
/// as greyscale; each must be 1920x1080. The list is read each time live video starts; each snap
/// returns the next file, from the first, and after the last the first again. Without the
/// variable (or with it empty) every frame is dark.
/// </remarks>
internal static class CameraStandIn
{
    /// <summary>Name of the environment variable that lists the frame files.</summary>
    public const string FramesVariable = "TIS_IMAGING_FRAMES";

    public const int Width = 1920;
    public const int Height = 1080;

    /// <summary>The cameras present, by name, with their serial numbers.</summary>
    public static readonly IReadOnlyDictionary<string, string> Cameras = new Dictionary<string, string>
    {
        ["DMM 37UX178-ML"] = "31710042",
    };

    /// <summary>The frame files named by <see cref="FramesVariable"/> now.</summary>
    public static IReadOnlyList<string> FrameFiles() =>
        (Environment.GetEnvironmentVariable(FramesVariable) ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>Reads one frame file as a 1920x1080 8-bit grey image; no file gives a dark frame.</summary>
    public static Mat ReadFrame(string? path)
    {
        if (path == null)
            return new Mat(Height, Width, MatType.CV_8UC1, Scalar.All(0));

        var frame = Cv2.ImRead(path, ImreadModes.Grayscale);
        if (frame.Empty() || frame.Width != Width || frame.Height != Height)
        {
            frame.Dispose();
            throw new ICException($"Frame file '{path}' is missing, unreadable or not {Width}x{Height}.");
        }
        return frame;
    }
}
