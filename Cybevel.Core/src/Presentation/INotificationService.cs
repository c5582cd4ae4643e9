using System.Threading.Tasks;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// Instantiates a service to send plain text (no child controls allowed) as notification to
    /// default notification area as well as on <see cref="Windows.UI.Notifications"/>.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Notify a message asynchronously.
        /// </summary>
        /// <param name="notificationLevel">The defined notification <see cref="ENotificationLevel"/>.</param>
        /// <param name="title">The title of the notification.</param>
        /// <param name="message">The content of the notification.</param>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message);

        /// <summary>
        /// Displays a notification asynchronously queued back to the user with the given
        /// notification tag.
        /// </summary>
        /// <param name="notificationLevel">The defined notification <see cref="ENotificationLevel"/>.</param>
        /// <param name="title">The title of the notification.</param>
        /// <param name="message">The content of the notification.</param>
        /// <param name="tag">The tag of the notification.</param>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message, string tag);

        /// <summary>
        /// Explicitly instantiates the service. Should be shortly after application startup is completed.
        /// </summary>
        /// <see cref="WPFNotificationService.StartNotificationServiceAsync"/>
        public Task StartNotificationServiceAsync();
    }
}
