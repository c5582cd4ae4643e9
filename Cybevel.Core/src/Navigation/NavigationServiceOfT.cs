/*
 * Keeps a separate navigation history for each presenter region, keyed by the tags the presenter
 * map reports when the service is built. It shows views by pushing or popping that history and
 * handing the matching view to the region's presenter. Navigating-from and navigating-to
 * notifications reach the view models only when the region is currently reachable from the root
 * presenter, and they cascade into regions nested inside the current view. Every completed
 * navigation, forward or back, ends with a NavigatedMessage on the default weak-reference
 * messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Messages;
using Cybevel.Core.Presentation;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation;

/// <summary>
/// A view model and the tag of its region; nothing uses it.
/// </summary>
internal class ViewModelTagPair
{
    public ViewModelTagPair(IViewModel viewModel, string tag)
    {
        ViewModel = viewModel;
        Tag = tag;
    }

    public IViewModel ViewModel { get; private set; }
    public string Tag { get; private set; }
}

/// <summary>
/// Instance of INavigationService.
/// </summary>
public class NavigationService<T> : INavigationService where T : System.Windows.Controls.Control
{
    private readonly INavigationMap<T> navigationMap;
    private readonly IPresenterMap<T> presenterMap;
    /// <summary>
    /// One stack per tag, whose top is the view model currently shown in that region; the tags are
    /// fixed at construction, so an unknown tag makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<string, Stack<IViewModel>> tagToHistoryMap;

    public NavigationService(INavigationMap<T> navigationMap, IPresenterMap<T> presenterMap)
    {
        this.navigationMap = navigationMap;
        this.presenterMap = presenterMap;

        this.tagToHistoryMap = new Dictionary<string, Stack<IViewModel>>();
        foreach (var tag in this.presenterMap.GetTags())
        {
            this.tagToHistoryMap.Add(tag, new Stack<IViewModel>());
        }
    }

    /// <inheritdoc />
    public bool CanGoBack(string tag = "default")
    {
        // The top entry is the current page, so going back needs one more beneath it: history [A,
        // B] has count 2 and can return to A, while [A] cannot.
        return this.tagToHistoryMap[tag].Count >= 2;
    }

    /// <inheritdoc />
    public async Task GoBackAsync(string tag = "default", CancellationToken cancellationToken = default)
    {
        if (this.tagToHistoryMap[tag].Count < 2)
        {
            throw new InvalidOperationException("Can not navigate backwards. Navigation history is empty.");
        }

        // The navigating-from signal has to run before the pop, because SignalNavigatingAsync
        // peeks the stack and must find the view model being left.
        var presenterIsInNavigationTree = this.CheckPresenterIsInNavigationTree(tag);
        if (presenterIsInNavigationTree)
        {
            await SignalNavigatingAsync(tag, false, false, cancellationToken);
        }

        this.tagToHistoryMap[tag].Pop();
        // After the pop the new top is the page returned to; its view is passed to GoBack and it
        // receives the navigating-to signal, with isForwardNavigation false.
        var viewModel = this.tagToHistoryMap[tag].Peek();
        var view = navigationMap.GetView(viewModel);
        this.presenterMap.GetPresenter(tag).GoBack(view);
        
        if (presenterIsInNavigationTree)
        {
            await SignalNavigatingAsync(tag, true, false, cancellationToken);
        }

        WeakReferenceMessenger.Default.Send(new NavigatedMessage(viewModel, tag));
    }

    /// <inheritdoc />
    public Task NavigateToAsync<TViewModel>(string tag = "default", CancellationToken cancellationToken = default) where TViewModel : IViewModel
    {
        return InternalNavigateToAsync(navigationMap.GetViewModel<TViewModel>(), tag, true, cancellationToken);
    }

    /// <inheritdoc />
    public Task NavigateToAsync(IViewModel viewModel, string tag = "default", CancellationToken cancellationToken = default)
    {
        return InternalNavigateToAsync(viewModel, tag, true, cancellationToken);
    }

    private async Task InternalNavigateToAsync(IViewModel destination, string tag,
        bool isForwardNavigation, CancellationToken cancellationToken)
    {
        var presenterIsInNavigationTree = this.CheckPresenterIsInNavigationTree(tag);
        if (presenterIsInNavigationTree)
        {
            await SignalNavigatingAsync(tag, false, isForwardNavigation, cancellationToken);
        }

        // Pushing before Present means the second signal peeks the destination; on the first
        // navigation in a region the stack was empty, so the first signal did nothing.
        this.tagToHistoryMap[tag].Push(destination);
        this.presenterMap.GetPresenter(tag).Present(this.navigationMap.GetView(destination));

        if (presenterIsInNavigationTree)
        {
            await SignalNavigatingAsync(tag, true, isForwardNavigation, cancellationToken);
        }

        // Sent whether or not the region is in the navigation tree, unlike the signals.
        WeakReferenceMessenger.Default.Send(new NavigatedMessage(destination, tag));
    }

    /// <summary>
    /// Signals the current view model at the top of navigation history at the specified tag parameter
    /// and any child view models in any child navigation pages that the view is navigating to or from.
    /// </summary>
    private async Task SignalNavigatingAsync(string tag, bool navigatingTo,
        bool isForwardNavigation, CancellationToken cancellationToken)
    {
        if (this.tagToHistoryMap[tag].Any())
        {
            var historyCurrentViewModel = this.tagToHistoryMap[tag].Peek();
            var historyCurrentView = navigationMap.GetView(historyCurrentViewModel);

            // A view that is itself a presenter hosts a nested region; its tag is looked up so
            // that region's current view model is signalled recursively.
            var presenterPage = historyCurrentView as IPresenter<T>;
            var navigationPage = historyCurrentView as INavigationPage;

            // The order nests the calls: on arrival the parent view model and page hear first and
            // nested regions after, while on departure nested regions are signalled first and the
            // parent last.
            if (navigatingTo)
            {
                await historyCurrentViewModel.HandleNavigatingToAsync(isForwardNavigation, cancellationToken);
                navigationPage?.HandleNavigatingTo();
            }

            if (presenterPage != null)
            {
                await SignalNavigatingAsync(presenterMap.GetPresenterTag(presenterPage),
                    navigatingTo, isForwardNavigation, cancellationToken);
            }

            if (!navigatingTo)
            {
                await historyCurrentViewModel.HandleNavigatingFromAsync(isForwardNavigation, cancellationToken);
                navigationPage?.HandleNavigatingFrom();
            }
        }
    }

    /// <summary>
    /// Checks if the the presenter at the specified tag is reached from navigation from link(s)
    /// in the root presenter or from link(s) in descendant navigation presenters.
    /// </summary>
    private bool CheckPresenterIsInNavigationTree(string tag)
    {
        return CheckPresenterIsInNavigationTreeRecursive(tag, presenterMap.GetRootPresenterTag());
    }

    /// <summary>
    /// Recursively searches node (presenter) children to check if anyone of them are equal to tag string.
    /// </summary>
    private bool CheckPresenterIsInNavigationTreeRecursive(string tag, string currentCheckingTag)
    {
        if (tag == currentCheckingTag)
        {
            return true;
        }

        // Only one chain is followed: from the root, each presenter whose current content is
        // another presenter leads to that child's tag, so a region counts only while every
        // presenter above it currently displays it.
        if (presenterMap.GetPresenter(currentCheckingTag).CurrentContent is IPresenter<T> childPresenter)
        {
            return CheckPresenterIsInNavigationTreeRecursive(tag, presenterMap.GetPresenterTag(childPresenter));
        }

        return false;
    }

    public void Register(IViewModel viewModel, string? tag = null)
    {
        throw new NotSupportedException();
    }

    public void Unregister(IViewModel viewModel)
    {
        throw new NotSupportedException();
    }
}
