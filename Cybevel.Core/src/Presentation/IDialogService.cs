using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// In every overload with responseOptions, the task result is an index into that list, so
    /// reordering the list changes the meaning of the result. Cancellation never closes the dialog,
    /// so callers must wait for the user. An empty title selects the default resource title. The
    /// Exception overloads display only the exception's Message.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Displays a non-blocking message (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowMessageAsync(string message, string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null);

        /// <summary>
        /// Display a message asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons. The order  
        /// corresponds to the returned index from the task completion.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog), indicating the response option that has been selected 
        /// with the index referring to <see cref="responseOptions"/>. Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowMessageAsync(string message, List<string> responseOptions, string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowErrorAsync(string errorMessage, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property will be displayed.
        /// </param>
        /// <param name="title">Optional title of the window.</param>
        Task ShowErrorAsync(Exception error, string title = "");

        /// <summary>
        /// Display an error message asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, string title = "",
            IEnumerable<MessageHyperlink> errorMessageHyperlinks = null);

        /// <summary>
        /// Display an error message asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property 
        /// will be displayed.
        /// </param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, string title = "");
    }
}
