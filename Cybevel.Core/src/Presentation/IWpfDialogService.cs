using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// A modified <see cref="IDialogService"/> handling dialogs with images.
    /// </summary>
    public interface IWpfDialogService : IDialogService
    {
        /// <summary>
        /// Displays a non-blocking message with a single image (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowMessageAsync(string message, BitmapSource? messageImage = null, string title = "", IEnumerable<MessageHyperlink>? messageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking message with a single image asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons. The order  
        /// corresponds to the returned index from the task completion.</param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog), indicating the response option that has been selected 
        /// with the index referring to <see cref="responseOptions"/>. Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowMessageAsync(string message, List<string> responseOptions, BitmapSource? messageImage = null, string title = "", IEnumerable<MessageHyperlink>? messageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with a single image (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowErrorAsync(string errorMessage, BitmapSource? messageImage = null, string title = "", IEnumerable<MessageHyperlink>? errorMessageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with a single image (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property will be displayed.
        /// </param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        Task ShowErrorAsync(Exception error, BitmapSource? messageImage = null, string title = "");

        /// <summary>
        /// Displays a non-blocking error message with a single image asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, BitmapSource? messageImage = null, string title = "",
            IEnumerable<MessageHyperlink>? errorMessageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with a single image asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property 
        /// will be displayed.
        /// </param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="messageImage">Bitmap image that will be shown with the message.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, BitmapSource? messageImage = null, string title = "");

        /// <summary>
        /// Displays a non-blocking message with multiple images (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowMessageAsync(string message, List<BitmapSource> messageImages, string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink>? messageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking message with multiple images asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons. The order  
        /// corresponds to the returned index from the task completion.</param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="messageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog), indicating the response option that has been selected 
        /// with the index referring to <see cref="responseOptions"/>. Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowMessageAsync(string message, List<string> responseOptions, List<BitmapSource> messageImages, string imagesHeader = "",
            string title = "", IEnumerable<MessageHyperlink>? messageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with multiple images (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        Task ShowErrorAsync(string errorMessage, List<BitmapSource> messageImages, string imagesHeader = "",
            string title = "", IEnumerable<MessageHyperlink>? errorMessageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with a multiple images (future calls to this method will not be suppressed).
        /// Uses the default resource title if <see cref="title"/> argument is empty.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property will be displayed.
        /// </param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        Task ShowErrorAsync(Exception error, List<BitmapSource> messageImages, string imagesHeader = "", string title = "");

        /// <summary>
        /// Displays a non-blocking error message with multiple images asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="errorMessage">Message to be displayed.</param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <param name="errorMessageHyperlinks">Enumerable that contains objects implementing <see cref="IInlineMessageHyperlink"/>.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, List<BitmapSource> messageImages, 
            string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink>? errorMessageHyperlinks = null);

        /// <summary>
        /// Displays a non-blocking error message with multiple images asynchronously, waiting for a user input.
        /// </summary>
        /// <param name="error">
        /// The exception whose <see cref="System.Exception.Message"/> property 
        /// will be displayed.
        /// </param>
        /// <param name="responseOptions">A list of options as strings displayed on buttons.
        /// The order corresponds to the returned index from the task completion.</param>
        /// <param name="messageImages">List of Bitmap images that will be shown with the message.</param>
        /// <param name="imagesHeader">Optional header displayed above images.</param>
        /// <param name="title">Optional title of the window.</param>
        /// <returns>A task that completes when the user has responded (dismisses the dialog),
        /// indicating the response option that has been selected with the index referring to
        /// <see cref="responseOptions"/>.
        /// Cancellation is ignored and will not cancel the dialog.</returns>
        Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, List<BitmapSource> messageImages, 
            string imagesHeader = "", string title = "");
    }
}
