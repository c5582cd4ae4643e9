/*
 * Tests record-and-playback proxies built with Castle DynamicProxy over IMeter. A
 * RecordingInterceptor forwards each call to a real Meter and appends the call, with its result or
 * exception, to a CallTrace under a tag. A PlaybackInterceptor with the same tag, on a proxy that
 * has no target, answers calls by dequeuing those records in order. Argument recording and
 * validation follow the same pattern, and RoutingInterceptor passes each call to the first
 * interceptor that targets its method name.
 */
using System.Text.Json;
using Castle.DynamicProxy;
using Cybevel.Core.Converters;
using Cybevel.Core.Proxy;

namespace Cybevel.Core.Tests;

/// <summary>
/// The interface covers a synchronous return, async methods with and without a result, an out
/// parameter after a CancellationToken, a void method and a method that throws.
/// </summary>
public interface IMeter
{
    int Read(string channel);
    Task<double> ReadAsync(string channel);
    Task WriteAsync(string channel);
    bool TryGet(CancellationToken cancellationToken, out int value);
    void Write(CancellationToken cancellationToken, string channel, double value);
    void Fail();
}

public class ProxyTests
{
    private sealed class Meter : IMeter
    {
        public List<string> Calls { get; } = new();
        /// <summary>
        /// The result is ten times the channel name's length, so "CH1" gives 30, and playback must
        /// reproduce that value without any Meter.
        /// </summary>
        public int Read(string channel) { Calls.Add($"Read {channel}"); return channel.Length * 10; }
        public Task<double> ReadAsync(string channel) { Calls.Add($"ReadAsync {channel}"); return Task.FromResult(-3.25); }
        /// <summary>
        /// The method yields before recording its call, so the recorder sees a task that is still
        /// running when the call returns.
        /// </summary>
        public async Task WriteAsync(string channel) { await Task.Yield(); Calls.Add($"WriteAsync {channel}"); }
        public bool TryGet(CancellationToken cancellationToken, out int value) { value = 42; return true; }
        public void Write(CancellationToken cancellationToken, string channel, double value) => Calls.Add($"Write {channel} {value}");
        public void Fail() => throw new InvalidOperationException("Detector offline");
    }

    private static readonly ProxyGenerator Generator = new();

    private static IMeter Recorder(IMeter target, CallTrace<CallRecord> trace) =>
        Generator.CreateInterfaceProxyWithTarget(target, new RecordingInterceptor("opm", trace));

    private static IMeter Player(CallTrace<CallRecord> trace) =>
        Generator.CreateInterfaceProxyWithoutTarget<IMeter>(new PlaybackInterceptor("opm", trace));

    [Fact]
    public async Task RecordedCalls_PlayBackWithoutTarget_AfterJsonRoundTrip()
    {
        var trace = new CallTrace<CallRecord>();
        var recorder = Recorder(new Meter(), trace);
        Assert.Equal(30, recorder.Read("CH1"));
        Assert.Equal(-3.25, await recorder.ReadAsync("CH1"));
        await recorder.WriteAsync("CH2");

        // A trace is saved and loaded as JSON, with the converters for doubles and untyped values.
        var options = new JsonSerializerOptions
        {
            Converters = { new JSONDoubleConverter(), new JSONObjectConverter(new List<Type>(), new List<Type>()) },
        };
        // The trace goes through a JSON round trip before playback, so the recorded 30 and -3.25
        // have to survive serialization.
        var loaded = JsonSerializer.Deserialize<CallTrace<CallRecord>>(JsonSerializer.Serialize(trace, options), options)!;
        var player = Player(loaded);

        Assert.Equal(30, player.Read("CH1"));
        Assert.Equal(-3.25, await player.ReadAsync("CH1"));
        await player.WriteAsync("CH2");
        // Each played call consumed one record, which leaves the loaded trace empty, so a fourth
        // call has nothing left to dequeue.
        Assert.Equal(0, loaded.Count);
        Assert.Throws<InvalidOperationException>(() => player.Read("CH1")); // trace used up
    }

    [Fact]
    public void OutParameterAfterCancellationToken_IsPlayedBack()
    {
        var trace = new CallTrace<CallRecord>();
        Recorder(new Meter(), trace).TryGet(CancellationToken.None, out _);

        using var cts = new CancellationTokenSource();
        // The live token differs from the recorded CancellationToken.None, yet the call still
        // matches and the out value 42 is written back.
        Assert.True(Player(trace).TryGet(cts.Token, out int value));

        Assert.Equal(42, value);
    }

    [Fact]
    public void RecordedException_IsRethrownOnPlayback()
    {
        var trace = new CallTrace<CallRecord>();
        var recorded = Assert.Throws<InvalidOperationException>(() => Recorder(new Meter(), trace).Fail());

        var played = Assert.Throws<InvalidOperationException>(() => Player(trace).Fail());

        Assert.Equal(recorded.Message, played.Message);
        Assert.Equal(0, trace.Count);

        // An exception type that cannot be made from its message still takes its record along.
        trace.Enqueue(new CallRecord("opm", "Fail", [], new DetectorLostException()));
        trace.Enqueue(new CallRecord("opm", "Fail", [], recorded));
        Assert.Throws<MissingMethodException>(() => Player(trace).Fail());
        Assert.Throws<InvalidOperationException>(() => Player(trace).Fail());
    }

    private sealed class DetectorLostException : Exception
    {
    }

    [Fact]
    public void ArgumentValidation_SkipsCancellationTokens_AndThrowsOnMismatch()
    {
        var trace = new CallTrace<CallArgumentsRecord>();
        var recorder = Generator.CreateInterfaceProxyWithTarget<IMeter>(new Meter(), new ArgumentRecordingInterceptor("ova", trace));
        recorder.Write(CancellationToken.None, "CH1", 1.5);
        recorder.Write(CancellationToken.None, "CH1", 1.5);
        var validator = Generator.CreateInterfaceProxyWithoutTarget<IMeter>(new ArgumentValidationInterceptor("ova", trace));
        using var cts = new CancellationTokenSource();

        validator.Write(cts.Token, "CH1", 1.5);
        // The first call matches its record, but 2.5 differs from the second recorded 1.5 and
        // throws. The exception type is checked by name only.
        var ex = Assert.ThrowsAny<Exception>(() => validator.Write(cts.Token, "CH1", 2.5));

        Assert.Equal("ArgumentMismatchException", ex.GetType().Name);
        Assert.Contains("index 1", ex.Message);
    }

    [Fact]
    public void Routing_SendsEachCallToFirstTargetingInterceptor_OthersProceed()
    {
        var meter = new Meter();
        var trace = new CallTrace<CallRecord>();
        var routing = new RoutingInterceptor(new ITargetedInterceptor[]
        {
            new SuppressionInterceptor(new List<string> { "Write" }),
            new RecordingInterceptor("opm", trace, new List<string> { "Read", "Write" }),
        });
        var proxy = Generator.CreateInterfaceProxyWithTarget<IMeter>(meter, routing);

        // Write is claimed by the SuppressionInterceptor listed first, so it reaches neither the
        // Meter nor the recorder, even though the recorder also targets Write. Read goes to the
        // recorder, and Fail, which neither interceptor targets, proceeds to the Meter and throws.
        proxy.Write(CancellationToken.None, "CH1", 1);
        proxy.Read("CH1");
        Assert.Throws<InvalidOperationException>(() => proxy.Fail());

        Assert.Equal(new[] { "Read CH1" }, meter.Calls);
        Assert.Equal("Read", Assert.Single(trace.Items).MethodName);
    }
}
