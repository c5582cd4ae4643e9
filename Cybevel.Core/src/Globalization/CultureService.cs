/*
 * Holds the current culture and pushes each change to observers through an ObservableDelegate.
 * Both subscribe calls pass the current culture to the delegate along with the observer, and
 * SetCulture replaces the culture before notifying.
 */
using System;

namespace Cybevel.Core.Globalization;

public class CultureService : ICultureService
{
    private readonly ObservableDelegate<System.Globalization.CultureInfo> observableDelegate;

    public CultureService()
    {
        observableDelegate = new ObservableDelegate<System.Globalization.CultureInfo>();
        // Starting in en-CA means CurrentCulture is never null, even before any SetCulture call.
        CurrentCulture = new System.Globalization.CultureInfo("en-CA");
    }

    public System.Globalization.CultureInfo CurrentCulture { get; private set; }

    /// <summary>
    /// WeakSubscribe and Subscribe differ only in which delegate method they call. Unsubscribe
    /// serves both.
    /// </summary>
    public void WeakSubscribe(IObserver<System.Globalization.CultureInfo> observer)
    {
        observableDelegate.WeakSubscribe(observer, CurrentCulture);
    }

    public void Subscribe(IObserver<System.Globalization.CultureInfo> observer)
    {
        observableDelegate.Subscribe(observer, CurrentCulture);
    }

    public void Unsubscribe(IObserver<System.Globalization.CultureInfo> observer)
    {
        observableDelegate.Unsubscribe(observer);
    }

    public void SetCulture(System.Globalization.CultureInfo culture)
    {
        // Assigning before notifying lets an observer that reads CurrentCulture see the new value.
        CurrentCulture = culture;
        observableDelegate.NotifyObservers(CurrentCulture);
    }
}
