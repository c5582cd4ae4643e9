/*
 * Checks FilePasswordService instances that FilePasswordServiceFactory makes for files in a
 * per-test temporary folder. A password set with ChangePassword must be accepted by a new service
 * reading the same file, wrong or replaced passwords must fail, and storing one password twice
 * must produce different file bytes.
 */
using Cybevel.Core.Logging;
using Cybevel.Core.Security;

namespace Cybevel.Core.Tests;

public sealed class SecurityTests : IDisposable
{
    private sealed class NullLoggingService : ILoggingService
    {
        public void Log(ELogLevel logLevel, string logMessage) { }
    }

    private readonly TempDirectory temp = new();
    private readonly FilePasswordServiceFactory factory = new(new NullLoggingService());

    public void Dispose() => temp.Dispose();

    private FilePasswordService Service(string file = "pw.bin") => factory.CreateFilePasswordService(temp.File(file));

    [Fact]
    public void ChangedPassword_AuthenticatesFromTheFile()
    {
        // A second service built on the same path authenticates, which shows the check reads what
        // the first service wrote to disk.
        Service().ChangePassword(Secure.String("s3cret!"));

        Assert.True(Service().Authenticate(Secure.String("s3cret!")));
    }

    [Fact]
    public void WrongOrReplacedPassword_FailsToAuthenticate()
    {
        var service = Service();
        service.ChangePassword(Secure.String("first\u0141"));

        // A change of case and a missing final character are each rejected.
        Assert.False(service.Authenticate(Secure.String("First\u0141")));
        Assert.False(service.Authenticate(Secure.String("first")));
        Assert.False(service.Authenticate(Secure.String("first\u0041"))); // differs only in a high byte

        // After a change, only the newest password is accepted.
        service.ChangePassword(Secure.String("second"));
        Assert.False(service.Authenticate(Secure.String("first\u0141")));
        Assert.True(service.Authenticate(Secure.String("second")));
    }

    [Fact]
    public void SamePassword_IsStoredWithFreshSalt()
    {
        Service("a.bin").ChangePassword(Secure.String("same"));
        Service("b.bin").ChangePassword(Secure.String("same"));

        Assert.NotEqual(File.ReadAllBytes(temp.File("a.bin")), File.ReadAllBytes(temp.File("b.bin")));
    }
}
