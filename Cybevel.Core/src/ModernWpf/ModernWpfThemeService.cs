using ModernWpf;
using Cybevel.Core.Theming;
using System;

namespace Cybevel.Core.ModernWpf
{
    /// <summary>
    /// Provides methods to get and set the application theme of a Cybevel.Core app that uses ModernWpf.
    /// </summary>
    public class ModernWpfThemeService : IThemeService
    {
        /// <summary>
        /// Keeps the subscribers and sends each theme change to them.
        /// </summary>
        private readonly ObservableDelegate<EApplicationTheme> observableDelegate;

        public ModernWpfThemeService()
        {
            this.observableDelegate = new ObservableDelegate<EApplicationTheme>();
        }

        /// <summary>
        /// Gets the application theme of the application.
        /// </summary>
        /// <returns>The application theme.</returns>
        public EApplicationTheme GetApplicationTheme()
        {
            switch (ThemeManager.Current.ApplicationTheme)
            {
                case ApplicationTheme.Light:
                    return EApplicationTheme.Light;
                case ApplicationTheme.Dark:
                    return EApplicationTheme.Dark;
                // ModernWpf uses a null ApplicationTheme to mean follow the operating system.
                case null:
                    return EApplicationTheme.SameAsOS;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Sets the application theme of the application
        /// </summary>
        /// <param name="theme">The value to which to attempt to set the application theme.</param>
        public void SetApplicationTheme(EApplicationTheme theme)
        {
            // Setting the theme it already has does nothing and does not notify subscribers.
            if (theme != this.GetApplicationTheme())
            {
                switch (theme)
                {
                    case EApplicationTheme.SameAsOS:
                        ThemeManager.Current.ApplicationTheme = null;
                        break;
                    case EApplicationTheme.Light:
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Light;
                        break;
                    case EApplicationTheme.Dark:
                        ThemeManager.Current.ApplicationTheme = ApplicationTheme.Dark;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // Observers are notified only after ThemeManager has been updated.
                this.observableDelegate.NotifyObservers(theme);
            }
        }

        /// <summary>
        /// Subscribes an IThemeService observer to value changes in the IThemeService.
        /// </summary>
        /// <param name="observer">The observer that is subscribing.</param>
        public void Subscribe(IObserver<EApplicationTheme> observer)
        {
            // The current theme is passed along so a new subscriber can start from it.
            this.observableDelegate.Subscribe(observer, this.GetApplicationTheme());
        }

        /// <summary>
        /// Unsubscribes an IThemeService observer from value changes in the IThemeService.
        /// </summary>
        /// <param name="observer">The observer that is unsubscribing.</param>
        public void Unsubscribe(IObserver<EApplicationTheme> observer)
        {
            this.observableDelegate.Unsubscribe(observer);
        }

        /// <summary>
        /// Subscribes an IThemeService observer to value changes in the IThemeService.
        /// </summary>
        /// <param name="observer">The observer that is subscribing.</param>
        public void WeakSubscribe(IObserver<EApplicationTheme> observer)
        {
            this.observableDelegate.WeakSubscribe(observer, this.GetApplicationTheme());
        }
    }
}
