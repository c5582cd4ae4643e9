/*
 * Drives BasicNavigationService with two page view models that write every navigation callback
 * into one shared log. The tests then check callback order, NavigatedMessage announcements and
 * per-tag back histories. Pages are registered under a tag, and navigation targets a tag,
 * "default" when none is given as the messages show. xUnit creates a new class instance for each
 * test, so every test starts with a fresh service, log and pages.
 */
using Cybevel.Core.Messages;
using Cybevel.Core.Navigation;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Tests;

[Collection(DefaultMessengerCollection.Name)]
public class NavigationTests
{
    /// <summary>
    /// Each callback is written as "&lt;class name&gt; &lt;to|from&gt; &lt;forward|back&gt;", so a
    /// single list captures both the order and the direction across both pages.
    /// </summary>
    public abstract class Page(List<string> log) : IViewModel
    {
        public string Name => GetType().Name;
        public Task HandleNavigatingFromAsync(bool isForwardNavigation, CancellationToken cancellationToken = default) => Note("from", isForwardNavigation);
        public Task HandleNavigatingToAsync(bool isForwardNavigation, CancellationToken cancellationToken = default) => Note("to", isForwardNavigation);

        private Task Note(string direction, bool isForwardNavigation)
        {
            log.Add($"{Name} {direction} {(isForwardNavigation ? "forward" : "back")}");
            return Task.CompletedTask;
        }
    }

    public sealed class Home(List<string> log) : Page(log);
    public sealed class Settings(List<string> log) : Page(log);

    private readonly List<string> log = new();
    private readonly Home home;
    private readonly Settings settings;
    private readonly BasicNavigationService navigation = new();

    // The fields keep the pages alive: the service holds them weakly.
    public NavigationTests() => (home, settings) = (new Home(log), new Settings(log));

    [Fact]
    public async Task NavigateForwardAndBack_SignalsPagesAndAnnouncesDestinations()
    {
        navigation.Register(home);
        navigation.Register(settings);
        using var recorder = new MessageRecorder<NavigatedMessage>();

        await navigation.NavigateToAsync<Home>();
        await navigation.NavigateToAsync<Settings>();
        Assert.True(navigation.CanGoBack());
        await navigation.GoBackAsync();

        Assert.False(navigation.CanGoBack());
        // The page being left is told before the page being entered, and going back passes false
        // to both handlers, hence "Settings from back" and then "Home to back".
        Assert.Equal(new[] { "Home to forward", "Home from forward", "Settings to forward", "Settings from back", "Home to back" }, log);
        Assert.Equal(new IViewModel[] { home, settings, home }, recorder.Messages.Select(m => m.Destination));
        Assert.All(recorder.Messages, m => Assert.Equal("default", m.Tag));
    }

    [Fact]
    public async Task TaggedRegistration_ServesOnlyItsRegion_AndRegionsKeepSeparateHistories()
    {
        navigation.Register(home);
        navigation.Register(settings, "side");

        // Settings is registered only under "side", so navigating to it in the default region
        // throws ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => navigation.NavigateToAsync<Settings>());
        await navigation.NavigateToAsync<Home>("side");
        await navigation.NavigateToAsync<Settings>("side");
        await navigation.NavigateToAsync<Home>();

        Assert.True(navigation.CanGoBack("side"));
        // The default region has visited only Home and has nothing to return to, while "side"
        // holds Home and then Settings.
        Assert.False(navigation.CanGoBack());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("side")]
    public async Task Unregister_RemovesPageFromHistory(string? registrationTag)
    {
        // The null row passes a null tag on purpose, and navigating to "side" afterward has to
        // work for both rows.
        navigation.Register(home, registrationTag!);
        navigation.Register(settings, registrationTag!);
        await navigation.NavigateToAsync<Home>("side");
        await navigation.NavigateToAsync<Settings>("side");

        navigation.Unregister(settings);

        // Unregistering Settings takes it out of the "side" history and leaves only Home there, so
        // no back step remains.
        Assert.False(navigation.CanGoBack("side"));
        await Assert.ThrowsAsync<ArgumentException>(() => navigation.NavigateToAsync<Settings>("side"));
    }

    [Fact]
    public async Task GoBackWithoutHistory_AndNullTag_Throw()
    {
        // Navigating by instance works without registering the page first, but it leaves only one
        // entry, so GoBackAsync has no earlier page.
        await navigation.NavigateToAsync(home);

        await Assert.ThrowsAsync<InvalidOperationException>(() => navigation.GoBackAsync());
        await Assert.ThrowsAsync<ArgumentNullException>(() => navigation.NavigateToAsync(settings, null!));
    }
}
