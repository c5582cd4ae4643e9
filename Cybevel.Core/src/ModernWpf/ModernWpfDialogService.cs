/*
 * Shows modal ModernWpf ContentDialog message boxes that are answered through a row of custom
 * buttons, and returns the zero-based index of the button pressed. Every public overload funnels
 * into InternalShowMessageAsync. Error overloads show the same dialog as message overloads, and
 * Exception overloads show only error.Message. InternalShowMessageAsync builds a four-row grid and
 * hands the text to SetupTextBlockText, which splits it into runs and hyperlinks. It then waits on
 * a semaphore shared by all calls on the instance, so only one dialog is shown at a time. Each
 * button's command hides the dialog and completes a TaskCompletionSource whose result the caller
 * awaits.
 */
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using Cybevel.Core.Exceptions;
using Cybevel.Core.Presentation;
using Cybevel.Core.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Cybevel.Core.ModernWpf
{
    public class ModernWpfDialogService : IWpfDialogService
    {
        /// <summary>
        /// NaN means no size was set, so dialogs and buttons keep their default font size. It is
        /// read each time a dialog is built, so SetFontSize affects only dialogs shown later.
        /// </summary>
        private double fontSize;
        /// <summary>
        /// Initial and maximum count of 1: a second call waits until the first dialog's response
        /// arrives.
        /// </summary>
        private readonly SemaphoreSlim contentDialogSempahore;

        public ModernWpfDialogService()
        {
            this.fontSize = double.NaN;
            this.contentDialogSempahore = new SemaphoreSlim(1, 1);
        }

        public void SetFontSize(double newFontSize)
        {
            this.fontSize = newFontSize;
        }

        public async Task ShowErrorAsync(string errorMessage, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            await this.ShowMessageAsync(errorMessage, title, errorMessageHyperlinks);
        }

        public async Task ShowErrorAsync(Exception error, string title = "")
        {
            await this.ShowMessageAsync(error.Message, title);
        }

        public async Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            return await this.ShowMessageAsync(errorMessage, responseOptions, title, errorMessageHyperlinks);
        }

        public async Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, string title = "")
        {
            return await this.ShowMessageAsync(error.Message, responseOptions, title);
        }

        /// <summary>
        /// A fixed single "OK" option, so the discarded index can only be 0.
        /// </summary>
        public async Task ShowMessageAsync(string message, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            await this.ShowMessageAsync(message, new List<string> { "OK" }, (BitmapSource)null, title, errorMessageHyperlinks);
        }

        public async Task<int> ShowMessageAsync(string message, List<string> responseOptions, string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null)
        {
            return await this.ShowMessageAsync(message, responseOptions, (BitmapSource)null, title, messageHyperlinks);
        }

        public async Task ShowMessageAsync(string message, BitmapSource messageImage = null, string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null)
        {
            await this.ShowMessageAsync(message, new List<string> { "OK" }, messageImage, title, messageHyperlinks);
        }

        public async Task<int> ShowMessageAsync(string message, List<string> responseOptions, BitmapSource messageImage = null, string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null)
        {
            // The single image is wrapped in a one-element list. A null image therefore becomes a
            // list holding null, which InternalShowMessageAsync treats as no image at all.
            return await this.InternalShowMessageAsync(message, responseOptions, new List<BitmapSource> { messageImage }, string.Empty, title, messageHyperlinks);
        }

        public async Task ShowErrorAsync(string errorMessage, BitmapSource messageImage = null, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            await this.ShowMessageAsync(errorMessage, messageImage, title, errorMessageHyperlinks);
        }

        public async Task ShowErrorAsync(Exception error, BitmapSource messageImage = null, string title = "")
        {
            await this.ShowMessageAsync(error.Message, messageImage, title);
        }

        public async Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, BitmapSource messageImage = null, string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            return await this.ShowMessageAsync(errorMessage, responseOptions, messageImage, title, errorMessageHyperlinks);
        }

        public async Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, BitmapSource messageImage = null, string title = "")
        {
            return await this.ShowMessageAsync(error.Message, responseOptions, messageImage, title);
        }

        public Task ShowMessageAsync(string message, List<BitmapSource> messageImages, string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null)
        {
            return this.ShowMessageAsync(message, new List<string> { "OK" }, messageImages, imagesHeader, title, messageHyperlinks);
        }

        public Task<int> ShowMessageAsync(string message, List<string> responseOptions, List<BitmapSource> messageImages, string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink> messageHyperlinks = null)
        {
            return this.InternalShowMessageAsync(message, responseOptions, messageImages, imagesHeader, title, messageHyperlinks);
        }

        public Task ShowErrorAsync(string errorMessage, List<BitmapSource> messageImages, string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            return this.ShowMessageAsync(errorMessage, messageImages, imagesHeader, title, errorMessageHyperlinks);
        }

        public Task ShowErrorAsync(Exception error, List<BitmapSource> messageImages, string imagesHeader = "", string title = "")
        {
            return this.ShowMessageAsync(error.Message, messageImages, imagesHeader, title);
        }

        public Task<int> ShowErrorAsync(string errorMessage, List<string> responseOptions, List<BitmapSource> messageImages, string imagesHeader = "", string title = "", IEnumerable<MessageHyperlink> errorMessageHyperlinks = null)
        {
            return this.ShowMessageAsync(errorMessage, responseOptions, messageImages, imagesHeader, title, errorMessageHyperlinks);
        }

        public Task<int> ShowErrorAsync(Exception error, List<string> responseOptions, List<BitmapSource> messageImages, string imagesHeader = "", string title = "")
        {
            return this.ShowMessageAsync(error.Message, responseOptions, messageImages, imagesHeader, title);
        }

        /// <summary>
        /// Builds the dialog content, shows it, and resolves to the index in responseOptions of the
        /// button pressed. It throws ArgumentException for an empty responseOptions, and hyperlink
        /// exceptions from SetupTextBlockText, before anything is shown.
        /// </summary>
        private async Task<int> InternalShowMessageAsync(string message, List<string> responseOptions, List<BitmapSource> messageImages, string imagesHeader, string title, IEnumerable<MessageHyperlink> messageHyperlinks)
        {
            ContentDialog dialog = new ContentDialog();
            // Overrides the ContentDialogMinHeight resource for this dialog only, setting it to
            // 50.
            dialog.Resources["ContentDialogMinHeight"] = 50d;
            TextBlock messageTextBlock = new TextBlock();
            Grid innerMessageGrid = new Grid();
            Image movingImage = new Image();
            Grid messageResponseDock = new Grid();

            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the button command that calls TrySetResult.
            TaskCompletionSource<int> dialogCompletionSource = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Dialog_ButtonClick cancels any click on the dialog's built-in buttons, so the dialog
            // closes only through the custom response buttons.
            dialog.PrimaryButtonClick += Dialog_ButtonClick;
            dialog.SecondaryButtonClick += Dialog_ButtonClick;
            dialog.CloseButtonClick += Dialog_ButtonClick;
            // The Opened handler moves keyboard focus to the first response button.
            dialog.Opened += Dialog_Opened;
            dialog.DefaultButton = ContentDialogButton.None;

            int messageResponseCount = responseOptions.Count;

            // One null image drops the whole list: [a, null, b] shows no image and no slider.
            if (messageImages.Any(messageImage => messageImage == null))
            {
                messageImages = null;
            }

            // This is checked before any layout is built; a null list has already failed at Count
            // above.
            if (messageResponseCount == 0)
            {
                throw new ArgumentException("Dialog requires one or more response options.");
            }

            int messageResponseStartColumn = 0;
            // A lone button gets an empty star column in front of it and sits in column 1, so it
            // fills the right half of the row. Two or more buttons start at column 0 and share the
            // row equally.
            if (messageResponseCount == 1)
            {
                ColumnDefinition columnDefinition = new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                };
                messageResponseDock.ColumnDefinitions.Add(columnDefinition);
                messageResponseStartColumn = 1;
            }

            if (!double.IsNaN(this.fontSize))
            {
                dialog.FontSize = this.fontSize;
            }

            // Rows are: 0 message text, 1 image slider, 2 image (star height), 3 response buttons.
            // Auto rows with no child take no height.
            RowDefinition rowDefinition = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            innerMessageGrid.RowDefinitions.Add(rowDefinition);
            rowDefinition = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            innerMessageGrid.RowDefinitions.Add(rowDefinition);
            rowDefinition = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            };
            innerMessageGrid.RowDefinitions.Add(rowDefinition);
            rowDefinition = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            innerMessageGrid.RowDefinitions.Add(rowDefinition);

            messageTextBlock.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(messageTextBlock, 0);
            innerMessageGrid.Children.Add(messageTextBlock);

            // The slider appears only for two or more images. Its range of 1 to Count, with
            // snapping ticks of 1, makes its value the 1-based position of the shown image.
            if (messageImages != null && messageImages.Count > 1)
            {
                Slider movingImageSlider = new Slider()
                {
                    Minimum = 1,
                    Maximum = messageImages.Count,
                    IsSnapToTickEnabled = true,
                    AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.None,
                    TickPlacement = System.Windows.Controls.Primitives.TickPlacement.Both,
                    TickFrequency = 1,
                    Margin = new Thickness(0, 12, 0, 0),
                };

                if (!string.IsNullOrEmpty(imagesHeader))
                {
                    // The header shows the header text followed by the slider value, for example
                    // "Frame 1" at the start.
                    ControlHelper.SetHeader(movingImageSlider, $"{imagesHeader} {movingImageSlider.Value}");
                }

                movingImageSlider.ValueChanged += (sender, e) =>
                {
                    // Converts the 1-based slider value to a list index: value 3 shows
                    // messageImages[2].
                    movingImage.Source = messageImages[(int)e.NewValue - 1];
                    if (!string.IsNullOrEmpty(imagesHeader))
                    {
                        ControlHelper.SetHeader(movingImageSlider, $"{imagesHeader} {movingImageSlider.Value}");
                    }
                };

                Grid.SetRow(movingImageSlider, 1);

                innerMessageGrid.Children.Add(movingImageSlider);
            }

            if (messageImages != null)
            {
                // Starts on the first image. The height is fixed to that of the tallest image, so
                // the dialog keeps one height as the slider switches images.
                movingImage.Source = messageImages[0];
                movingImage.Height = messageImages.Max(messageImage => messageImage.Height);
                Grid.SetRow(movingImage, 2);
                movingImage.Margin = new Thickness(0, 12, 0, 0);
                innerMessageGrid.Children.Add(movingImage);
            }

            // Each response gets its own star column and button, and CommandParameter carries the
            // index back to the command.
            for (int responseIndex = 0; responseIndex < responseOptions.Count; responseIndex++)
            {
                Button responseButton = new Button();

                if (!double.IsNaN(this.fontSize))
                {
                    responseButton.FontSize = this.fontSize;
                }

                ColumnDefinition columnDefinition = new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                };
                messageResponseDock.ColumnDefinitions.Add(columnDefinition);
                responseButton.HorizontalAlignment = HorizontalAlignment.Stretch;

                // Margins leave a 12-unit gap between neighbours: the last button has 6 on its
                // left, the first 6 on its right, and middle ones 6 on both sides. A single button
                // is also the last, so it takes the first branch.
                if (responseIndex == responseOptions.Count - 1)
                {
                    responseButton.Margin = new Thickness(6, 0, 0, 0);
                }
                else if (responseIndex == 0)
                {
                    responseButton.Margin = new Thickness(0, 0, 6, 0);
                }
                else
                {
                    responseButton.Margin = new Thickness(6, 0, 6, 0);
                }

                responseButton.CommandParameter = responseIndex;
                responseButton.Content = responseOptions[responseIndex];
                Grid.SetColumn(responseButton, responseIndex + messageResponseStartColumn);
                // Hides the dialog, then completes the pending task with the index; TrySetResult
                // ignores any later completion.
                responseButton.Command = new CommunityToolkit.Mvvm.Input.RelayCommand<int>(selectedResponseIndex =>
                {
                    dialog.Hide();
                    dialogCompletionSource.TrySetResult(selectedResponseIndex);
                }, (selectedResponseIndex) => true);
                messageResponseDock.Children.Add(responseButton);
            }

            // The response row goes in the last grid row, 12 units below the content above it.
            Grid.SetRow(messageResponseDock, 3);
            messageResponseDock.Margin = new Thickness(0, 12, 0, 0);
            innerMessageGrid.Children.Add(messageResponseDock);

            dialog.Content = innerMessageGrid;

            // An empty title leaves the dialog's Title unset.
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }

            // Hyperlink errors are thrown here, before the semaphore is taken or anything is
            // shown.
            this.SetupTextBlockText(messageTextBlock, message, messageHyperlinks);

            int response;
            // ConfigureAwait(true) resumes on the captured context, so the dialog is shown from
            // the calling thread, normally the UI thread.
            await Task.Delay(10).ConfigureAwait(true);
            // Waits until any other dialog from this instance has been answered, and holds the
            // semaphore until this dialog's response arrives.
            await this.contentDialogSempahore.WaitAsync();
            try
            {
                Task<ContentDialogResult> showTask = dialog.ShowAsync();
                // If ShowAsync faults, its exceptions are passed to the completion source, so the
                // await below throws instead of waiting for a button press. The
                // ContentDialogResult itself is otherwise unused.
                _ = showTask.ContinueWith(failedShowTask => dialogCompletionSource.TrySetException(failedShowTask.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
                response = await dialogCompletionSource.Task;
            }
            finally
            {
                // Released in finally so a faulted show does not block every later dialog.
                this.contentDialogSempahore.Release();
            }

            // Handlers are detached once the response has arrived.
            dialog.PrimaryButtonClick -= Dialog_ButtonClick;
            dialog.SecondaryButtonClick -= Dialog_ButtonClick;
            dialog.CloseButtonClick -= Dialog_ButtonClick;
            dialog.Opened -= Dialog_Opened;
            return response;
        }

        /// <summary>
        /// Fills the text block with plain text when the list is null; otherwise it builds runs and
        /// hyperlinks from right to left. An empty list yields one run holding the whole message.
        /// Example: "Read the guide now" with a link on "guide" at 9 gives Run "Read the ",
        /// Hyperlink "guide", Run " now".
        /// </summary>
        private void SetupTextBlockText(TextBlock textBlock, string message, IEnumerable<MessageHyperlink> messageHyperlinks)
        {
            if (messageHyperlinks == null)
            {
                textBlock.Text = message;
                return;
            }

            textBlock.Inlines.Clear();

            // Two entries with the same text and occurrence index throw
            // DuplicateHyperlinkTargetException.
            if (messageHyperlinks.GroupBy(messageHyperlink => (messageHyperlink.HyperlinkText, messageHyperlink.HyperlinkTextIndex)).Any(hyperlinkGroup => hyperlinkGroup.Count() > 1))
            {
                throw new DuplicateHyperlinkTargetException("One or more hyperlinks target the same text. Only one hyperlink can be attached to any segment of text.");
            }

            List<(MessageHyperlink messageHyperlink, int hyperlinkStartLocation)> hyperlinkLocations = messageHyperlinks.Select(messageHyperlink =>
            {
                // A result of -1 means the requested occurrence is absent, which throws
                // HyperlinkTargetNotFoundException.
                int hyperlinkStartLocation = StringIndexOfNth.IndexOfNth(message, messageHyperlink.HyperlinkText, messageHyperlink.HyperlinkTextIndex);
                if (hyperlinkStartLocation == -1)
                {
                    throw new HyperlinkTargetNotFoundException("Could not find one or more hyperlink targets.");
                }

                return (messageHyperlink, hyperlinkStartLocation);
            }).ToList();

            // Sorted by start position, largest first, so the message is cut from its end and the
            // earlier links keep their positions.
            hyperlinkLocations.Sort((hyperlinkLocation1, hyperlinkLocation2) => hyperlinkLocation2.hyperlinkStartLocation.CompareTo(hyperlinkLocation1.hyperlinkStartLocation));

            foreach (MessageHyperlink messageHyperlink in hyperlinkLocations.Select(hyperlinkLocation => hyperlinkLocation.messageHyperlink))
            {
                // Searched again in the shortened message, so a link overlapping one already cut
                // off is no longer found. Example: "see docs here" with links "here" (at 9) and
                // "docs here" (at 4). After "here" is handled the message is "see docs ", so "docs
                // here" gives -1.
                int hyperlinkStartLocation = StringIndexOfNth.IndexOfNth(message, messageHyperlink.HyperlinkText, messageHyperlink.HyperlinkTextIndex);
                if (hyperlinkStartLocation == -1)
                {
                    throw new DuplicateHyperlinkTargetException("One or more hyperlinks target the same text. Only one hyperlink can be attached to any segment of text.");
                }

                // Text after the link, if any, is prepended as a run. Since links are handled
                // right to left, prepending keeps the message order.
                if (hyperlinkStartLocation + messageHyperlink.HyperlinkText.Length < message.Length)
                {
                    if (textBlock.Inlines.Count() > 0)
                    {
                        textBlock.Inlines.InsertBefore(textBlock.Inlines.FirstInline, new Run(message.Substring(hyperlinkStartLocation + messageHyperlink.HyperlinkText.Length)));
                    }
                    else
                    {
                        textBlock.Inlines.Add(new Run(message.Substring(hyperlinkStartLocation + messageHyperlink.HyperlinkText.Length)));
                    }
                }
                // Keeps only the text before the link, for the next, earlier link.
                message = message.Substring(0, hyperlinkStartLocation);

                // new Uri throws UriFormatException when URL is not a valid absolute URI.
                Hyperlink hyperlink = new Hyperlink(new Run(messageHyperlink.HyperlinkText)) { NavigateUri = new Uri(messageHyperlink.URL) };
                hyperlink.RequestNavigate += this.Hyperlink_RequestNavigate;
                if (textBlock.Inlines.Count() > 0)
                {
                    textBlock.Inlines.InsertBefore(textBlock.Inlines.FirstInline, hyperlink);
                }
                else
                {
                    textBlock.Inlines.Add(hyperlink);
                }
            }

            // The remaining prefix becomes the first run, even when it is empty because the
            // message starts with a link.
            if (textBlock.Inlines.Count() > 0)
            {
                textBlock.Inlines.InsertBefore(textBlock.Inlines.FirstInline, new Run(message));
            }
            else
            {
                textBlock.Inlines.Add(new Run(message));
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's URI text to Process.Start and marks the routed event handled.
            Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// Finds the response-button row as the Grid among the content grid's children and focuses
        /// its first child. With a single response that child is still the button, because the
        /// spacer column holds no element.
        /// </summary>
        private async void Dialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs args)
        {
            Grid responseGrid = null;

            await Task.Delay(1);

            foreach (UIElement uiElement in ((Grid)sender.Content).Children)
            {
                if (uiElement is Grid grid)
                {
                    responseGrid = grid;
                }
            }
            Keyboard.Focus(responseGrid.Children[0]);
        }

        private void Dialog_ButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // Keeps the dialog open on any built-in button click, since closing goes through
            // dialog.Hide in the response commands.
            args.Cancel = true;
        }
    }
}
