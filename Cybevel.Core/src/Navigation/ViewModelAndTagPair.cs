using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation;

/// <summary>
/// Container with a viewmodel and a tag.
/// </summary>
internal class ViewModelAndTagPair
{
    /// <summary>
    /// Held weakly so registering a screen does not keep it alive; ViewModel returns null once it
    /// is collected.
    /// </summary>
    private readonly WeakReference<IViewModel> viewModelWeakReference;

    /// <summary>
    /// Instantiates a new viewmodel and tag container.
    /// </summary>
    public ViewModelAndTagPair(IViewModel viewModel, string? tag)
    {
        this.viewModelWeakReference = new WeakReference<IViewModel>(viewModel);
        this.Tag = tag;
    }

    public IViewModel ViewModel
    {
        get
        {
            this.viewModelWeakReference.TryGetTarget(out var target);
            return target;
        }
    }

    public string Tag { get; private set; }
}
