using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Core.ViewModel
{
    /// <summary>
    /// Navigation looks up view models by Name, so it should stay stable while the view model is
    /// registered. HandleNavigatingFromAsync and HandleNavigatingToAsync both receive
    /// isForwardNavigation: it is true for a new forward path and false for going back. Both accept
    /// a cancellation token.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Gets the name of the <see cref="IViewModel"/> to be used by the navigation service.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The method will be called when the <see cref="IViewModel"/> is being navigated from.
        /// </summary>
        /// <seealso cref="HandleNavigatingFrom"/>
        /// <param name="isForwardNavigation">Whether the navigator is moving forward (new path) or backwards (go back).</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancellation support.</param>
        public Task HandleNavigatingFromAsync(bool isForwardNavigation, CancellationToken cancellationToken = default);

        /// <summary>
        /// The method will be called when the <see cref="IViewModel"/> is being navigated to.
        /// </summary>
        /// <seealso cref="HandleNavigatingTo"/>
        /// <param name="isForwardNavigation">Whether the navigator is moving forward (new path) or backwards (go back).</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancellation support.</param>
        public Task HandleNavigatingToAsync(bool isForwardNavigation, CancellationToken cancellationToken = default);
    }
}
