/*
 * Contract for pairing view-model instances with pages and looking up either one by instance or by
 * view-model type.
 */
using System.Windows.Controls;
using Cybevel.Core.ViewModel;
namespace Cybevel.Core.Navigation
{
    public interface INavigationMap
    {
        void Add(IViewModel viewModel, Page view);

        IViewModel GetViewModel<T>();

        Page GetPage(IViewModel viewModel);

        Page GetPage<T>();

        bool ContainsViewModel(IViewModel viewModel);
    }
}
