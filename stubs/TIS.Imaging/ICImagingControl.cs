// TIS.Imaging replacement: the imaging control that opens a camera by name, runs its live video
// and holds its settings (VCD properties), over the stand-in camera of CameraStandIn.cs.
namespace TIS.Imaging;

/// <summary>
/// Opens one camera (<see cref="Device"/>), runs its live video and delivers frames to its
/// <see cref="Sink"/>.
/// </summary>
public class ICImagingControl : IDisposable
{
    private string device = "";
    private IReadOnlyList<string> frameFiles = [];
    private int nextFrame;

    /// <summary>True once disposed.</summary>
    public bool IsDisposed { get; private set; }

    /// <summary>The sink that takes the frames.</summary>
    public FrameSnapSink? Sink
    {
        get => field;
        set
        {
            field = value;
            if (value != null)
                value.Control = this;
        }
    }

    /// <summary>Name of the open camera; setting it opens that camera (<see cref="ICException"/> when there is none).</summary>
    public string Device
    {
        get => device;
        set
        {
            ThrowIfDisposed();
            if (!CameraStandIn.Cameras.TryGetValue(value, out var serialNumber))
                throw new ICException($"No camera named '{value}' is connected.");
            LiveStop();
            device = value;
            DeviceCurrent = new CameraDevice(value, serialNumber);
        }
    }

    /// <summary>The open camera, or null.</summary>
    public CameraDevice? DeviceCurrent { get; private set; }

    /// <summary>True while a camera is open and the control is not disposed.</summary>
    public bool DeviceValid => !IsDisposed && DeviceCurrent != null;

    /// <summary>True between <see cref="LiveStart"/> and <see cref="LiveStop"/>.</summary>
    public bool LiveVideoRunning { get; private set; }

    /// <summary>Video format, e.g. "Y800 (1920x1080)"; the stand-in camera has only that one.</summary>
    public string VideoFormat
    {
        get => field;
        set
        {
            ThrowIfNoDevice();
            if (LiveVideoRunning)
                throw new ICException("The video format cannot change while live video runs.");
            if (value != "Y800 (1920x1080)")
                throw new ICException($"Video format '{value}' is not supported.");
            field = value;
        }
    } = "Y800 (1920x1080)";

    /// <summary>Frame rate in frames per second.</summary>
    public float DeviceFrameRate { get; set; } = 15;

    /// <summary>The camera's settings.</summary>
    public VCDPropertyItems VCDPropertyItems { get; } = new();

    /// <summary>
    /// Starts live video (<see cref="ICException"/> when no camera is open): the frames start again
    /// from the first file listed now. A call while live video runs changes nothing.
    /// </summary>
    public void LiveStart()
    {
        ThrowIfNoDevice();
        if (LiveVideoRunning)
            return;
        frameFiles = CameraStandIn.FrameFiles();
        nextFrame = 0;
        LiveVideoRunning = true;
    }

    /// <summary>Stops live video.</summary>
    public void LiveStop() => LiveVideoRunning = false;

    /// <summary>Closes the camera.</summary>
    public void Dispose()
    {
        LiveStop();
        DeviceCurrent = null;
        IsDisposed = true;
        GC.SuppressFinalize(this);
    }

    /// <summary>The next frame of the running live video, for the sink.</summary>
    internal FrameQueueBuffer SnapFrame()
    {
        if (!DeviceValid || !LiveVideoRunning)
            throw new ICException("Live video is not running.");
        string? path = frameFiles.Count == 0 ? null : frameFiles[nextFrame++ % frameFiles.Count];
        return new FrameQueueBuffer(CameraStandIn.ReadFrame(path));
    }

    private void ThrowIfDisposed() => ObjectDisposedException.ThrowIf(IsDisposed, this);

    private void ThrowIfNoDevice()
    {
        ThrowIfDisposed();
        if (DeviceCurrent == null)
            throw new ICException("No camera is open.");
    }
}

/// <summary>An open camera.</summary>
public class CameraDevice(string name, string serialNumber)
{
    /// <summary>The camera's name.</summary>
    public string Name { get; } = name;

    /// <summary>The camera's serial number.</summary>
    public string GetSerialNumber() => serialNumber;
}

/// <summary>The settings of a camera, each addressed by an item and an element id (<see cref="VCDGUIDs"/>).</summary>
public class VCDPropertyItems
{
    private readonly Dictionary<(Guid, Guid), object> properties = new();

    /// <summary>The setting of the item's element, as a switch or a range.</summary>
    public T Find<T>(Guid itemId, Guid elementId) where T : class, new()
    {
        if (!properties.TryGetValue((itemId, elementId), out var property) || property is not T)
            properties[(itemId, elementId)] = property = new T();
        return (T)property;
    }
}

/// <summary>An on/off setting.</summary>
public class VCDSwitchProperty
{
    /// <summary>On or off.</summary>
    public bool Switch { get; set; }
}

/// <summary>A numeric setting.</summary>
public class VCDRangeProperty
{
    /// <summary>The value.</summary>
    public int Value { get; set; }
}

/// <summary>Ids of the camera settings: items (what) and elements (which part of it).</summary>
public static class VCDGUIDs
{
    /// <summary>Gain.</summary>
    public static readonly Guid VCDID_Gain = new("7a1e0001-0000-4000-8000-000000000001");
    /// <summary>Exposure.</summary>
    public static readonly Guid VCDID_Exposure = new("7a1e0001-0000-4000-8000-000000000002");
    /// <summary>Region the automatic functions look at.</summary>
    public static readonly Guid VCDID_AutoFunctionsROI = new("7a1e0001-0000-4000-8000-000000000003");
    /// <summary>Horizontal flip.</summary>
    public static readonly Guid VCDID_FlipHorizontal = new("7a1e0001-0000-4000-8000-000000000004");
    /// <summary>Vertical flip.</summary>
    public static readonly Guid VCDID_FlipVertical = new("7a1e0001-0000-4000-8000-000000000005");
    /// <summary>Gamma.</summary>
    public static readonly Guid VCDID_Gamma = new("7a1e0001-0000-4000-8000-000000000006");
    /// <summary>Brightness.</summary>
    public static readonly Guid VCDID_Brightness = new("7a1e0001-0000-4000-8000-000000000007");
    /// <summary>Noise reduction.</summary>
    public static readonly Guid VCDID_Denoise = new("7a1e0001-0000-4000-8000-000000000008");
    /// <summary>The item's automatic switch.</summary>
    public static readonly Guid VCDElement_Auto = new("7a1e0002-0000-4000-8000-000000000001");
    /// <summary>The item's value.</summary>
    public static readonly Guid VCDElement_Value = new("7a1e0002-0000-4000-8000-000000000002");
}
