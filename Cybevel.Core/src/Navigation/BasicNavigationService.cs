/*
 * Keeps a separate back stack of view models for each string tag and navigates by notifying the
 * outgoing and incoming view models, then sending a NavigatedMessage through the default
 * WeakReferenceMessenger. History entries and registrations hold view models only through weak
 * references, so collected view models drop out. Navigation and CanGoBack first prune dead entries
 * for their tag, and type lookups prune dead registrations. Register must come before
 * NavigateToAsync<T> can resolve a type. Unregister removes a view model from the registration
 * list and from its tag's history, or from every tag's history if it was registered without a tag.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cybevel.Core.Messages;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation;

/// <summary>
/// Instance of INavigationService.
/// </summary>
public class BasicNavigationService : INavigationService
{
    /// <summary>
    /// History for each tag, where the last element is the view model currently shown for that tag.
    /// A tag's entry is created lazily by SignalNavigatingAsync and deleted when
    /// RemoveViewModelFromHistoryMap empties it.
    /// </summary>
    private readonly Dictionary<string, StackList<WeakReference<IViewModel>>> tagToHistoryMap;
    /// <summary>
    /// Searched by GetViewModel&lt;T&gt;. A pair with a null tag matches any tag.
    /// </summary>
    private readonly List<ViewModelAndTagPair> registeredViewModels;

    public BasicNavigationService()
    {
        tagToHistoryMap = new Dictionary<string, StackList<WeakReference<IViewModel>>>();
        registeredViewModels = new List<ViewModelAndTagPair>();
    }

    /// <inheritdoc />
    public bool CanGoBack(string tag = "default")
    {
        ThrowExceptionIfTagIsNull(tag);
        ClearDeadHistoryReferences(tag);
        // Two entries are needed: the top is the current page, and the one below it is where going
        // back lands. An unknown tag yields false rather than throwing.
        return tagToHistoryMap.ContainsKey(tag) && tagToHistoryMap[tag].Count >= 2;
    }

    /// <inheritdoc />
    public async Task GoBackAsync(string tag = "default", CancellationToken cancellationToken = default)
    {
        ThrowExceptionIfTagIsNull(tag);
        ClearDeadHistoryReferences(tag);
        if (!tagToHistoryMap.ContainsKey(tag) || tagToHistoryMap[tag].Count < 2)
        {
            throw new InvalidOperationException("Can not navigate backwards. Navigation history is empty.");
        }

        // The outgoing view model is told first, with isForwardNavigation false. It is then
        // popped, so the second signal below reaches the newly exposed top entry.
        await SignalNavigatingAsync(tag, false, false, cancellationToken);
        tagToHistoryMap[tag].Pop();
        // If the weak target was collected after pruning, destination stays null.
        // SignalNavigatingAsync then returns without a call, and no NavigatedMessage is sent.
        tagToHistoryMap[tag].Peek().TryGetTarget(out var destination);
        await SignalNavigatingAsync(tag, true, false, cancellationToken);

        if (destination != null)
        {
            WeakReferenceMessenger.Default.Send(new NavigatedMessage(destination, tag));
        }
    }

    /// <inheritdoc />
    public Task NavigateToAsync<T>(string tag = "default", CancellationToken cancellationToken = default)
        where T : IViewModel
    {
        ThrowExceptionIfTagIsNull(tag);
        // GetViewModel<T> throws ArgumentException before any history change if no live
        // registration of exactly type T matches the tag.
        return InternalNavigateToAsync(GetViewModel<T>(tag), tag, true, cancellationToken);
    }

    /// <inheritdoc />
    public Task NavigateToAsync(IViewModel viewModel, string tag = "default", CancellationToken cancellationToken = default)
    {
        ThrowExceptionIfTagIsNull(tag);
        return InternalNavigateToAsync(viewModel, tag, true, cancellationToken);
    }

    /// <inheritdoc />
    public void Register(IViewModel viewModel, string tag = null)
    {
        // Duplicates are not checked, so registering the same view model twice adds two pairs, and
        // Unregister removes only the first pair it finds.
        registeredViewModels.Add(new ViewModelAndTagPair(viewModel, tag));
    }

    /// <inheritdoc />
    public void Unregister(IViewModel viewModel)
    {
        var viewModelAndTagPair = registeredViewModels.FirstOrDefault(viewModelAndTag =>
            viewModelAndTag.ViewModel == viewModel);
        if (viewModelAndTagPair != null)
        {
            registeredViewModels.Remove(viewModelAndTagPair);
            if (viewModelAndTagPair.Tag != null)
            {
                RemoveViewModelFromHistoryMap(viewModelAndTagPair.ViewModel, viewModelAndTagPair.Tag);
            }
            else
            {
                // ToList takes a snapshot of the keys because RemoveViewModelFromHistoryMap may
                // remove a tag from the dictionary during the loop.
                foreach (var tag in tagToHistoryMap.Keys.ToList())
                {
                    RemoveViewModelFromHistoryMap(viewModelAndTagPair.ViewModel, tag);
                }
            }
        }
    }

    private async Task InternalNavigateToAsync(IViewModel destination, string tag, bool isForwardNavigation,
        CancellationToken cancellationToken)
    {
        ClearDeadHistoryReferences(tag);
        await SignalNavigatingAsync(tag, false, isForwardNavigation, cancellationToken);
        // Pushed between the two signals, so the first signal reaches the previous top and the
        // second reaches destination itself. Only a weak reference is stored, so the entry lasts
        // only as long as something else holds the view model.
        tagToHistoryMap[tag].Push(new WeakReference<IViewModel>(destination));
        await SignalNavigatingAsync(tag, true, isForwardNavigation, cancellationToken);

        WeakReferenceMessenger.Default.Send(new NavigatedMessage(destination, tag));
    }

    /// <summary>
    /// Signals the current view model at the top of navigation history at the specified tag parameter
    /// that the view is navigating to or from.
    /// </summary>
    private async Task SignalNavigatingAsync(string tag, bool navigatingTo,
        bool isForwardNavigation, CancellationToken cancellationToken)
    {
        // Creating the tag's stack here lets the indexer in the Push that follows succeed for a
        // tag never seen before. InternalNavigateToAsync depends on this call coming before that
        // Push.
        if (!tagToHistoryMap.ContainsKey(tag))
        {
            tagToHistoryMap.Add(tag, new StackList<WeakReference<IViewModel>>());
        }

        if (tagToHistoryMap[tag].Any())
        {
            // A collected top entry is skipped without notification; the code does not fall back
            // to a lower entry.
            if (!tagToHistoryMap[tag].Peek().TryGetTarget(out var historyCurrentViewModel))
            {
                return;
            }

            if (navigatingTo)
            {
                await historyCurrentViewModel.HandleNavigatingToAsync(isForwardNavigation, cancellationToken);
            }

            if (!navigatingTo)
            {
                await historyCurrentViewModel.HandleNavigatingFromAsync(isForwardNavigation, cancellationToken);
            }
        }
    }

    private IViewModel GetViewModel<T>(string tag)
    {
        ClearDeadRegistrations();
        // The type must match exactly through GetType, so a subclass of T is not found. The first
        // matching registration in insertion order wins, and a pair registered with tag null can
        // be used under every tag.
        var viewModelAndTagPair = registeredViewModels.FirstOrDefault(
            candidateViewModelAndTag =>
                candidateViewModelAndTag.ViewModel.GetType() == typeof(T) &&
                (candidateViewModelAndTag.Tag == null || candidateViewModelAndTag.Tag == tag));

        if (viewModelAndTagPair == null)
        {
            throw new ArgumentException("Navigation map contains no view model of type " + typeof(T) + ".");
        }

        return viewModelAndTagPair.ViewModel;
    }

    private void ClearDeadRegistrations()
    {
        // ViewModel returns null once its weak target is collected, so this drops those pairs.
        registeredViewModels.RemoveAll(viewModelAndTag => viewModelAndTag.ViewModel == null);
    }


    private void ClearDeadHistoryReferences(string tag)
    {
        if (tagToHistoryMap.TryGetValue(tag, out var history))
        {
            history.RemoveAll(weakReference => !weakReference.TryGetTarget(out _));
        }
    }

    private void RemoveViewModelFromHistoryMap(IViewModel viewModel, string tag)
    {
        if (tagToHistoryMap.TryGetValue(tag, out var viewModelsForTag))
        {
            // Drops the given view model and any collected entries in one pass. All occurrences
            // go, including ones below the top, so a later GoBackAsync lands on an entry that is
            // still present.
            viewModelsForTag.RemoveAll(viewModelReference =>
                !viewModelReference.TryGetTarget(out var target) || viewModel == target);
            if (viewModelsForTag.Count == 0)
            {
                // Removing the now-empty stack lets SignalNavigatingAsync recreate it the next
                // time the tag is used.
                tagToHistoryMap.Remove(tag);
            }
        }
    }

    private void ThrowExceptionIfTagIsNull(string tag)
    {
        if (tag == null)
        {
            throw new ArgumentNullException(nameof(tag), "Tag cannot be null.");
        }
    }
}
