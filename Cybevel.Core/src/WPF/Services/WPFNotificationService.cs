using Cybevel.Core.Presentation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Notification.Wpf;

namespace Cybevel.Core.WPF.Services
{
    /// <summary>
    /// Holds the arguments of a NotifyAsync call made before the service was started, so it can be
    /// shown later.
    /// </summary>
    class Notification
    {
        public Notification(ENotificationLevel notificationLevel, string title, string message, string tag)
        {
            NotificationLevel = notificationLevel;
            Title = title;
            Message = message;
            Tag = tag;
        }
        public ENotificationLevel NotificationLevel { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Tag { get; private set; }
    }

    /// <summary>
    /// A notification service for desktop notifications.
    /// The current implementation is based on 'Notification.Wpf'.
    /// At applicaiton startup the <see cref="StartNotificationServiceAsync"/> needs to be called.
    /// Until the service is started any noticifations are queued.
    /// </summary>
    public class WPFNotificationService : INotificationService
    {
        private readonly NotificationManager notificationManager;
        private readonly ResourceDictionary resourceDictionary;
        private readonly string defaultTag;

        private readonly Queue<Notification> notificationQueue;
        private bool serviceStarted = false;

        /// <summary>
        /// Creates an instance of a <see cref="WPFNotificationService"/>.
        /// </summary>
        /// <param name="resourceDictionary"></param>
        /// <param name="defaultTag"></param>
        public WPFNotificationService(ResourceDictionary resourceDictionary, string defaultTag = "")
        {
            this.resourceDictionary = resourceDictionary;
            notificationManager = new NotificationManager();
            notificationQueue = new Queue<Notification> ();
            this.defaultTag = defaultTag;
            serviceStarted = false;
        }

        /// <summary>
        /// The notification service needs to be started before notifications are shown.
        /// After issuing the start flag, all queued notifications will be handled.
        /// </summary>
        /// <returns></returns>
        public async Task StartNotificationServiceAsync()
        {
            // The flag is set before the queue is drained, so the replayed NotifyAsync calls show
            // the notifications instead of queueing them again.
            serviceStarted = true;
            // Queued notifications are shown in the same order they were raised.
            while(notificationQueue.Count > 0)
            {
                Notification notification = notificationQueue.Dequeue();

                await NotifyAsync(notification.NotificationLevel, notification.Title, notification.Message, notification.Tag);
            }
        }

        /// <summary>
        /// Shows a desktop notification with the specified level, title and message.
        /// </summary>
        /// <param name="notificationLevel">The notification level.<see cref="ENotificationLevel"/></param>
        /// <param name="title">The title of the notification.</param>
        /// <param name="message">The message to be displayed.</param>
        /// <param name="tag">A tag to assign the notificaiton to.</param>
        /// <returns></returns>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message, string tag)
        {
            // Before StartNotificationServiceAsync is called, nothing is shown. Notifications are
            // only queued, with no limit on how many.
            if(serviceStarted)
            {
                NotificationContent content = new NotificationContent()
                {
                    Title = title,
                    Message = message,
                    Background = ConfigureNotificationBackground(notificationLevel),
                    Foreground = ConfigureNotificationForeground(notificationLevel),
                    Type = ConvertNotificatioLevelToNotificationType(notificationLevel),
                    Icon = ConfigureNotificationIcon(notificationLevel),
                };
                notificationManager.Show(content, tag);
            }
            else
            {
                notificationQueue.Enqueue(new Notification(notificationLevel, title, message, tag));
            }

            // Showing is synchronous, so the returned task is always already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows a desktop notification with the specified level, title and message.
        /// </summary>
        /// <param name="notificationLevel">The notification level.<see cref="ENotificationLevel"/></param>
        /// <param name="title">The title of the notification.</param>
        /// <param name="message">The message to be displayed.</param>
        /// <returns></returns>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message)
        {
            // Uses the tag given to the constructor, which defaults to an empty string.
            return NotifyAsync(notificationLevel, title, message, defaultTag);
        }

        /// <summary>
        /// Converts the <see cref="ENotificationLevel"/> into the respective <see cref="NotificationType"/>.
        /// </summary>
        /// <param name="notificationLevel">The notification level to be converted.</param>
        /// <returns>The matching <see cref="NotificationType"/></returns>
        /// <exception cref="NotImplementedException"></exception>
        private NotificationType ConvertNotificatioLevelToNotificationType(ENotificationLevel notificationLevel)
        {
            // Both Warning and Error map to NotificationType.Warning; the two are told apart only
            // by brushes and icon.
            return notificationLevel switch
            {
                ENotificationLevel.Regular => NotificationType.None,
                ENotificationLevel.Info => NotificationType.Information,
                ENotificationLevel.Warning => NotificationType.Warning,
                ENotificationLevel.Error => NotificationType.Warning,
                _ => throw new NotImplementedException("Notification level not implemented.")
            };
        }

        /// <summary>
        /// Finds the proper <see cref="Brush"/> for the <see cref="ENotificationLevel"/> from <see cref="ResourceDictionary"/>.
        /// </summary>
        /// <param name="notificationLevel">The notification level.</param>
        /// <returns>A <see cref="Brush"/> with the sepcified background color.</returns>
        /// <exception cref="NotImplementedException"></exception>
        private Brush? ConfigureNotificationBackground(ENotificationLevel notificationLevel)
        {
            // A missing resource key gives null rather than an exception, which leaves the
            // library's default background in place.
            return notificationLevel switch
            {
                ENotificationLevel.Regular => resourceDictionary.Contains("RegularNotificationBackgroundBrush") ? (Brush)resourceDictionary["RegularNotificationBackgroundBrush"] : null,
                ENotificationLevel.Info => resourceDictionary.Contains("InfoNotificationBackgroundBrush") ? (Brush)resourceDictionary["InfoNotificationBackgroundBrush"] : null,
                ENotificationLevel.Warning => resourceDictionary.Contains("WarningNotificationBackgroundBrush") ? (Brush)resourceDictionary["WarningNotificationBackgroundBrush"] : null,
                ENotificationLevel.Error => resourceDictionary.Contains("ErrorNotificationBackgroundBrush") ? (Brush)resourceDictionary["ErrorNotificationBackgroundBrush"] : null,
                _ => throw new NotImplementedException("Notification level not implemented.")
            };
        }

        /// <summary>
        /// Finds the proper <see cref="Brush"/> for the <see cref="ENotificationLevel"/> from <see cref="ResourceDictionary"/>.
        /// </summary>
        /// <param name="notificationLevel">The notification level.</param>
        /// <returns>A <see cref="Brush"/> with the sepcified foreground color.</returns>
        /// <exception cref="NotImplementedException"></exception>
        private Brush? ConfigureNotificationForeground(ENotificationLevel notificationLevel)
        {
            // A missing key gives null; this value also colours the icon glyph.
            return notificationLevel switch
            {
                ENotificationLevel.Regular => resourceDictionary.Contains("RegularNotificationForegroundBrush") ? (Brush)resourceDictionary["RegularNotificationForegroundBrush"] : null,
                ENotificationLevel.Info => resourceDictionary.Contains("InfoNotificationForegroundBrush") ? (Brush)resourceDictionary["InfoNotificationForegroundBrush"] : null,
                ENotificationLevel.Warning => resourceDictionary.Contains("WarningNotificationForegroundBrush") ? (Brush)resourceDictionary["WarningNotificationForegroundBrush"] : null,
                ENotificationLevel.Error => resourceDictionary.Contains("ErrorNotificationForegroundBrush") ? (Brush)resourceDictionary["ErrorNotificationForegroundBrush"] : null,
                _ => throw new NotImplementedException("Notification level not implemented.")
            };
        }

        /// <summary>
        /// 'Notification.Wpf' implements notification icons via a <see cref="TextBlock"/>.
        /// This method creates a default icon for the notification service with the corresponding color.
        /// </summary>
        /// <param name="notificationLevel">The notification level.</param>
        /// <returns>A <see cref="TextBlock"/> with the corresponding icon.</returns>
        /// <exception cref="NotImplementedException"></exception>
        private object ConfigureNotificationIcon(ENotificationLevel notificationLevel)
        {
            TextBlock textBlock = new TextBlock()
            {
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                Foreground = ConfigureNotificationForeground(notificationLevel)
            };

            // Regular has no icon, and the text block built above is thrown away.
            switch (notificationLevel)
            {
                case ENotificationLevel.Regular:
                    return null!;
                case ENotificationLevel.Info:
                    // The glyph codes are code points in the Segoe MDL2 Assets font set above and
                    // only render in that font.
                    textBlock.Text = "\xE946";
                    break;
                case ENotificationLevel.Warning:
                    textBlock.Text = "\xE7BA";
                    break;
                case ENotificationLevel.Error:
                    textBlock.Text = "\xE783";
                    break;
                default:
                    throw new NotImplementedException("Notification level not implemented.");
            }

            return textBlock;
        }
    }
}
