using System.Windows.Controls;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation
{
    /// <summary>
    /// A generic interface that maps between <see cref="IViewModel"/> and <see cref="Control"/>.
    /// </summary>
    /// <typeparam name="T">The target view type.</typeparam>
    public interface INavigationMap<T> where T : Control
    {
        /// <summary>
        /// Add a view model - view pair to the map.
        /// </summary>
        /// <param name="viewModel">The target view model.</param>
        /// <param name="view">The target view.</param>
        public void Add(IViewModel viewModel, T view);

        /// <summary>
        /// Get a corresponding view model from this map for a specific type of view model.
        /// </summary>
        /// <typeparam name="T2">The type of the requested view model.</typeparam>
        /// <returns>The corresponding view model.</returns>
        public IViewModel GetViewModel<T2>();

        /// <summary>
        /// Get a corresponding view for a view model in this map.
        /// </summary>
        /// <param name="viewModel">The target view model.</param>
        /// <returns>The corresponding view.</returns>
        public T GetView(IViewModel viewModel);

        /// <summary>
        /// Get a corresponding view for a specific type of view model.
        /// </summary>
        /// <typeparam name="T2">The type of the target view model.</typeparam>
        /// <returns>The corresponding view.</returns>
        public T GetView<T2>();

        /// <summary>
        /// Checks whether this map contains a view model.
        /// </summary>
        /// <param name="viewModel">The target view model.</param>
        /// <returns><c>True</c> if the map contains such a view model, <c>false</c> otherwise.</returns>
        public bool ContainsViewModel(IViewModel viewModel);
    }
}
