using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// A generic presenter interface with a target control designed to work with
    /// <see cref="INavigationService"/> or as a holder for certain generic controls.
    /// </summary>
    public interface IPresenter<T> where T : Control
    {
        /// <summary>
        /// Presents the current content control.
        /// </summary>
        public T CurrentContent { get; }

        /// <summary>
        /// Presents a control in an out-of-scope. This should only be called by <see cref="INavigationService"/>.
        /// </summary>
        /// <param name="content">The target content to be presented by <see cref="IPresenter"/>.</param>
        public void Present(T content);

        /// <summary>
        /// Present the previous content control in an out-of-scope. This should only be called by <see cref="INavigationService"/>.
        /// </summary>
        /// <param name="previousContent">The target content to be presented by <see cref="IPresenter"/>.</param>
        public void GoBack(T previousContent);
    }
}
