using System.Threading;
using System.Threading.Tasks;
using Cybevel.Core.ViewModel;

namespace Cybevel.Core.Navigation
{
    /// <summary>
    /// A service that allows navigation between view models.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigate to the previous view asynchronously.
        /// </summary>
        /// <param name="tag">The tag of the presenter to navigate</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancellation support.</param>
        /// <remarks>This does <b>not</b> throw an exception when it does nothing.</remarks>
        public Task GoBackAsync(string tag = "default", CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns <c>true</c> when <see cref="GoBackAsync"/> does anything, <c>false</c> otherwise.
        /// </summary>
        /// <param name="tag">The tag of the presenter to navigate.</param>
        public bool CanGoBack(string tag = "default");

        /// <summary>
        /// Navigate to a view model of the given type asynchronously.
        /// The view model must have been created with a previous call to <see cref="INavigationService.Register"/>
        /// with a tag corresponding to <see cref="tag"/>.
        /// </summary>
        /// <typeparam name="T">The target view model to navigate to.</typeparam>
        /// <param name="tag">The tag of the navigation service to navigate</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancellation support.</param>
        /// <remarks>This does <b>not</b> throw an exception when it does nothing.</remarks>
        public Task NavigateToAsync<T>(string tag = "default", CancellationToken cancellationToken = default) 
            where T : IViewModel;
        
        /// <summary>
        /// Navigate to a view model asynchronously.
        /// The view model must have been created with a previous call to <see cref="INavigationService.Register"/>
        /// with a tag corresponding to <see cref="tag"/>.
        /// </summary>
        /// <param name="viewModel">The target view model to navigate to.</param>
        /// <param name="tag">The tag of the navigation service to navigate</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancellation support.</param>
        /// <remarks>This does <b>not</b> throw an exception when it does nothing.</remarks>
        public Task NavigateToAsync(IViewModel viewModel, string tag = "default", CancellationToken cancellationToken = default);

        /// <summary>
        /// Registers a <see cref="INavigationPage"/> to this navigation service. After registration,
        /// it is possible to navigate to it using <see cref="INavigationService.NavigateToAsync<T>"/>.
        /// </summary>
        /// <param name="viewModel">The <see cref="INavigationPage"/> to register.</param>
        /// <param name="tag">The tag of the navigation service to subscribe to. If not specified,
        /// <see cref="viewModel"/>'s tag it will be be determined based on its interfaces.</param>
        public void Register(IViewModel viewModel, string tag = null);

        /// <summary>
        /// Unregisters a <see cref="INavigationPage"/> and removes it from a navigation service.
        /// </summary>
        /// <param name="viewModel">The view model to unregister.</param>
        /// <exception cref="KeyNotFoundException"/>
        /// <exception cref="InvalidOperationException"/>
        public void Unregister(IViewModel viewModel);
    }
}
