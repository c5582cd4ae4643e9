/*
 * Holds a one-to-one map from view model instances to WPF controls of a single control type T, and
 * sets each control's DataContext to its view model when it is added. Lookups go either by
 * instance or by the exact runtime type of the view model, and throw ArgumentException when
 * nothing matches.
 */
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation;

/// <summary>
/// Provides two way lookup between view models and associated content.
/// </summary>
public class NavigationMap<T> : INavigationMap<T>
    where T : System.Windows.Controls.Control
{
    private readonly Dictionary<IViewModel, T> viewModelToContentMap;

    public NavigationMap()
    {
        this.viewModelToContentMap = new Dictionary<IViewModel, T>();
    }

    public void Add(IViewModel viewModel, T view)
    {
        view.DataContext = viewModel;
        // Dictionary.Add throws for a view model already present, but DataContext has been set by
        // then.
        viewModelToContentMap.Add(viewModel, view);
    }

    public bool ContainsViewModel(IViewModel viewModel)
    {
        return viewModelToContentMap.ContainsKey(viewModel);
    }

    public T GetView(IViewModel viewModel)
    {
        if (!viewModelToContentMap.ContainsKey(viewModel))
        {
            throw new ArgumentException("Navigation map contains no matching view for the specified viewmodel.");
        }

        return viewModelToContentMap[viewModel];
    }

    public T GetView<T2>()
    {
        // This is a linear search by exact type. If several view models share that type, the
        // dictionary's enumeration order decides which one is returned.
        foreach (var viewModelInMap in viewModelToContentMap.Keys)
        {
            if (viewModelInMap.GetType() == typeof(T2))
            {
                return viewModelToContentMap[viewModelInMap];
            }
        }

        throw new ArgumentException("Navigation map contains no matching view for the specified viewmodel type.");
    }

    public IViewModel GetViewModel<T2>()
    {
        foreach (var viewModelInMap in viewModelToContentMap.Keys)
        {
            if (viewModelInMap.GetType() == typeof(T2))
            {
                return viewModelInMap;
            }
        }

        throw new ArgumentException("Navigation map contains no view model of type " + typeof(T2) + ".");
    }
}
