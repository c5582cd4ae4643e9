/*
 * Tests assorted Core utilities. BarcodeService gathers characters typed in quick succession into
 * one barcode, then sends a BarcodeScannedMessage and logs an Info entry. SaveService writes
 * data-contract objects to files under a user or application scope folder, or to a given path. The
 * remaining tests cover the string and sequence search helpers and the disposed-object guard.
 */
using System.Runtime.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Extensions;
using Cybevel.Core.Logging;
using Cybevel.Core.Messages;
using Cybevel.Core.Utility;
using Nito.AsyncEx;

namespace Cybevel.Core.Tests;

public class BarcodeTests
{
    private sealed class ListLoggingService : ILoggingService
    {
        public List<string> Entries { get; } = new();
        public void Log(ELogLevel logLevel, string logMessage) => Entries.Add($"{logLevel} {logMessage}");
    }

    /// <summary>Runs the scan inside a synchronization context, as on a UI thread, and collects the barcodes.</summary>
    private static IReadOnlyList<BarcodeScannedMessage> Scan(ILoggingService logging, Func<BarcodeService, Task> typing)
    {
        // A private messenger keeps barcode messages apart from other tests, so this class needs
        // no serialized collection.
        var messenger = new WeakReferenceMessenger();
        using var recorder = new MessageRecorder<BarcodeScannedMessage>(messenger);
        AsyncContext.Run(async () =>
        {
            await typing(new BarcodeService(logging, messenger));
            // Messages arrive asynchronously, so the loop polls every 10 ms, for up to five
            // seconds, until the first barcode appears.
            var deadline = DateTime.UtcNow.AddSeconds(5);
            while (recorder.Messages.Count == 0 && DateTime.UtcNow < deadline)
            {
                await Task.Delay(10);
            }
            await Task.Delay(100); // room for an unexpected second barcode
        });
        return recorder.Messages;
    }

    private static void Type(BarcodeService service, string text)
    {
        foreach (char c in text) service.Input(c);
    }

    [Fact]
    public void FastCharacters_AreSentAsOneTrimmedBarcode()
    {
        var logging = new ListLoggingService();

        // All the characters are typed in one burst ending in a carriage return, and the barcode
        // that is sent no longer contains it.
        var barcodes = Scan(logging, service => { Type(service, "SN-0042\r"); return Task.CompletedTask; });

        Assert.Equal("SN-0042", Assert.Single(barcodes).Barcode);
        Assert.Equal(new[] { "Info Barcode scanned: SN-0042" }, logging.Entries);
    }

    [Fact]
    public void SingleKeypress_IsDropped_AndNextBurstStartsEmpty()
    {
        var barcodes = Scan(new ListLoggingService(), async service =>
        {
            service.Input('x');
            // A 400 ms pause follows the lone 'x', so it is discarded rather than put in front of
            // "123".
            await Task.Delay(400);
            Type(service, "123");
        });

        Assert.Equal("123", Assert.Single(barcodes).Barcode);
    }
}

public sealed class SaveServiceTests : IDisposable
{
    [DataContract]
    public class Profile
    {
        [DataContract] public class Limits { [DataMember] public double Max { get; set; } }

        [DataMember] public string Name { get; set; } = "";
        // Declared as object: the nested type must be known to the serializer.
        [DataMember] public object? Extra { get; set; }
    }

    /// <summary>
    /// A unique subfolder name for each test instance keeps tests from sharing files.
    /// </summary>
    private readonly string subFolder = "core-tests-" + Guid.NewGuid().ToString("N");
    private readonly SaveService service;

    public SaveServiceTests() => service = new SaveService(subFolder);

    public void Dispose()
    {
        // The subfolder lies under a Cybevel folder in roaming application data, so cleanup
        // removes the subfolder and then the parent only if it is empty.
        string cybevel = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cybevel");
        Directory.Delete(Path.Combine(cybevel, subFolder), recursive: true);
        if (!Directory.EnumerateFileSystemEntries(cybevel).Any())
        {
            try { Directory.Delete(cybevel); } catch (IOException) { } // another run may be using it
        }
    }

    [Fact]
    public void SaveByTagInUserScope_ThenExistsAndLoads_NotInTheApplicationScope()
    {
        Assert.False(service.Exists("profile.xml", EScope.User));

        service.Save(new Profile { Name = "OPM" }, "profile.xml", EScope.User);

        Assert.True(service.Exists("profile.xml", EScope.User));
        // Application is the per-machine scope: a different folder.
        Assert.False(service.Exists("profile.xml", EScope.Application));
        Assert.Equal("OPM", service.Load<Profile>("profile.xml", EScope.User).Name);
    }

    [Fact]
    public void SaveByPath_OverwritesLongerFileAndKeepsNestedTypes()
    {
        using var temp = new TempDirectory();
        string path = temp.File("profile.xml");
        // The first file holds a 500-character name, so the shorter second save must replace the
        // whole file and not just overwrite its beginning.
        service.Save(new Profile { Name = new string('x', 500) }, path);

        service.Save(new Profile { Name = "short", Extra = new Profile.Limits { Max = 2.5 } }, path);

        var loaded = service.Load<Profile>(path);
        Assert.True(service.Exists(path));
        Assert.Equal("short", loaded.Name);
        // Extra is declared as object, so reading it back as Profile.Limits with Max 2.5 shows the
        // nested type survives the round trip.
        Assert.Equal(2.5, Assert.IsType<Profile.Limits>(loaded.Extra).Max);
    }
}

public class HelperTests
{
    private sealed record Item(string Name);

    private sealed class Device : IDisposable { public void Dispose() { } }

    [Theory]
    [InlineData("a,b,c", ",", 2, 3)]
    [InlineData("a,b,c", ",", 3, -1)]
    [InlineData("aaa", "aa", 2, 1)] // overlapping matches count
    public void IndexOfNth_FindsNthOccurrence(string text, string find, int n, int expected)
    {
        // For "aaa" and "aa", the first match is at 0 and the second at 1, so the search resumes
        // one character after a match; "a,b,c" has no third comma, which gives -1.
        Assert.Equal(expected, text.IndexOfNth(find, n));
    }

    [Fact]
    public void IndexOfNth_RejectsNBelowOne() => Assert.Throws<ArgumentOutOfRangeException>(() => "a,b".IndexOfNth(",", 0));

    [Fact]
    public void FindIndex_StopsAtFirstMatch_OrGivesMinusOne()
    {
        static IEnumerable<int> Endless() { for (int i = 0; ; i++) yield return i; }

        // The squares run 0, 1, 4, 9, so the first above 5 is at index 3, and the endless source
        // shows enumeration stops there.
        Assert.Equal(3, Endless().FindIndex(i => i * i > 5));
        Assert.Equal(-1, new[] { 1, 2 }.FindIndex(i => i > 2));
    }

    [Fact]
    public void ReadOnlyListIndexOf_ComparesByReference()
    {
        var probe = new Item("OPM");
        IReadOnlyList<Item> items = new[] { new Item("OPM"), probe };

        // Item is a record with value equality, yet the equal first element is not matched; only
        // the same instance at index 1 is.
        Assert.Equal(1, items.IndexOf(probe));
        Assert.Equal(-1, items.IndexOf(new Item("OSX")));
    }

    [Fact]
    public void ThrowExceptionIfDisposed_ThrowsOnlyWhenDisposed()
    {
        var device = new Device();
        device.ThrowExceptionIfDisposed(false);

        // The exception's ObjectName is the object's runtime type name, here Device.
        Assert.Equal(nameof(Device), Assert.Throws<ObjectDisposedException>(() => device.ThrowExceptionIfDisposed(true)).ObjectName);
    }
}
