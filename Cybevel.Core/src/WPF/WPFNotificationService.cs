/*
 * Shows in-app toast notifications through Notification.Wpf, styled by notification level.
 * NotifyAsync builds a NotificationContent whose type, brushes and icon are each picked by a
 * switch over ENotificationLevel, with brushes looked up by fixed keys in the ResourceDictionary
 * passed to the constructor. The three-argument overload forwards the tag given at construction.
 * Every switch throws NotImplementedException for a level outside Regular, Info, Warning and
 * Error, so such a level fails before anything is shown.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Notification.Wpf;
using Cybevel.Core.Presentation;

namespace Cybevel.Core.WPF
{
    public class WPFNotificationService : INotificationService
    {
        private NotificationManager notificationManager;
        /// <summary>
        /// Source of the per-level brushes, read by keys of the form
        /// &lt;Level&gt;NotificationBackgroundBrush and &lt;Level&gt;NotificationForegroundBrush.
        /// </summary>
        private ResourceDictionary resourceDictionary;

        /// <summary>
        /// Tag used by the overload that takes no tag argument; it is an empty string unless the
        /// caller supplies one.
        /// </summary>
        private string defaultTag;

        public WPFNotificationService(
            ResourceDictionary resourceDictionary,
            string defaultTag = ""
        )
        {
            this.resourceDictionary = resourceDictionary;
            // Created once per service instance and reused for every notification this service
            // shows.
            notificationManager = new NotificationManager(null);
            this.defaultTag = defaultTag;
        }

        /// <summary>
        /// Show runs synchronously, so the returned Task is already completed and awaiting it does
        /// not wait for the notification to appear or close.
        /// </summary>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message, string tag)
        {
            var content = new NotificationContent
            {
                Title = title,
                Message = message,
                Background = ConfigureNotificationBackground(notificationLevel),
                Foreground = ConfigureNotificationForeground(notificationLevel),
                Type = ConvertNotificatioLevelToNotificationType(notificationLevel),
                Icon = ConfigureNotificationIcon(notificationLevel)
            };

            // 通知する
            notificationManager.Show(content, tag, null, null, null, true, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Convenience overload that behaves like the four-argument form, using the constructor's
        /// defaultTag.
        /// </summary>
        public Task NotifyAsync(ENotificationLevel notificationLevel, string title, string message)
        {
            return NotifyAsync(notificationLevel, title, message, defaultTag);
        }

        private NotificationType ConvertNotificatioLevelToNotificationType(ENotificationLevel notificationLevel)
        {
            // 通知レベルによって、描画タイプを指定
            switch (notificationLevel)
            {
                // Regular gets NotificationType.None and, further down, no icon, so it is set
                // apart only by its brushes.
                case ENotificationLevel.Regular:
                    return NotificationType.None;
                case ENotificationLevel.Info:
                    return NotificationType.Information;
                case ENotificationLevel.Warning:
                    return NotificationType.Warning;
                case ENotificationLevel.Error:
                    return NotificationType.Warning;
                default:
                    // Reached only for enum values outside the four handled levels, for example a
                    // value cast from an integer.
                    throw new NotImplementedException("Notification level not implemented.");
            }
        }

        /// <summary>
        /// Returns null when the dictionary lacks the key, so a theme may define brushes for only
        /// some levels. If a key is present but its value is not a Brush, the cast throws
        /// InvalidCastException.
        /// </summary>
        private Brush ConfigureNotificationBackground(ENotificationLevel notificationLevel)
        {
            switch (notificationLevel)
            {
                case ENotificationLevel.Regular:
                    return resourceDictionary.Contains("RegularNotificationBackgroundBrush")
                        ? (Brush)resourceDictionary["RegularNotificationBackgroundBrush"]
                        : null;
                case ENotificationLevel.Info:
                    return resourceDictionary.Contains("InfoNotificationBackgroundBrush")
                        ? (Brush)resourceDictionary["InfoNotificationBackgroundBrush"]
                        : null;
                case ENotificationLevel.Warning:
                    return resourceDictionary.Contains("WarningNotificationBackgroundBrush")
                        ? (Brush)resourceDictionary["WarningNotificationBackgroundBrush"]
                        : null;
                case ENotificationLevel.Error:
                    return resourceDictionary.Contains("ErrorNotificationBackgroundBrush")
                        ? (Brush)resourceDictionary["ErrorNotificationBackgroundBrush"]
                        : null;
                default:
                    throw new NotImplementedException("Notification level not implemented.");
            }
        }

        /// <summary>
        /// Uses the same lookup as the background but with Foreground keys. It also colours the
        /// icon glyph, so text and icon share one brush.
        /// </summary>
        private Brush ConfigureNotificationForeground(ENotificationLevel notificationLevel)
        {
            switch (notificationLevel)
            {
                case ENotificationLevel.Regular:
                    return resourceDictionary.Contains("RegularNotificationForegroundBrush")
                        ? (Brush)resourceDictionary["RegularNotificationForegroundBrush"]
                        : null;
                case ENotificationLevel.Info:
                    return resourceDictionary.Contains("InfoNotificationForegroundBrush")
                        ? (Brush)resourceDictionary["InfoNotificationForegroundBrush"]
                        : null;
                case ENotificationLevel.Warning:
                    return resourceDictionary.Contains("WarningNotificationForegroundBrush")
                        ? (Brush)resourceDictionary["WarningNotificationForegroundBrush"]
                        : null;
                case ENotificationLevel.Error:
                    return resourceDictionary.Contains("ErrorNotificationForegroundBrush")
                        ? (Brush)resourceDictionary["ErrorNotificationForegroundBrush"]
                        : null;
                default:
                    throw new NotImplementedException("Notification level not implemented.");
            }
        }

        /// <summary>
        /// Builds a Segoe MDL2 Assets TextBlock whose glyph depends on the level. The TextBlock is
        /// created before the switch, so Regular constructs one and then discards it by returning
        /// null.
        /// </summary>
        private object ConfigureNotificationIcon(ENotificationLevel notificationLevel)
        {
            // アイコンを設定する
            var icon = new TextBlock()
            {
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 24,
                FontWeight = FontWeights.Bold,
                Foreground = ConfigureNotificationForeground(notificationLevel)
            };

            // notificationLevelでiconの種類を変更
            switch (notificationLevel)
            {
                case ENotificationLevel.Regular:
                    return null;
                case ENotificationLevel.Info:
                    // Each level sets its own code point in that font; because the TextBlock is
                    // new on every call, no two notifications share one icon element.
                    icon.Text = "\uE946";
                    return icon;
                case ENotificationLevel.Warning:
                    icon.Text = "\uE7BA";
                    return icon;
                case ENotificationLevel.Error:
                    icon.Text = "\uE783";
                    return icon;
                default:
                    throw new NotImplementedException("Notification level not implemented.");
            }
        }
    }
}
