/*
 * Turns culture changes into NGettext catalogs. At construction it weakly subscribes itself to the
 * culture service. Each Update builds a Catalog for its domain and notifies its own observers.
 */
using NGettext;
using Cybevel.Core.Globalization;
using System;
using System.Globalization;
using System.Windows;

namespace Cybevel.Core.Localization;

public class CatalogProvider : ICatalogProvider, IObserver<CultureInfo>
{
    private readonly ObservableDelegate<ICatalog> observableDelegate;
    private readonly string domain;

    public CatalogProvider(string domain, ICultureService cultureService)
    {
        observableDelegate = new ObservableDelegate<ICatalog>();
        this.domain = domain;
        cultureService.WeakSubscribe(this);
    }

    /// <summary>
    /// Stays null until the first Update, so a subscribe before then passes null to the delegate.
    /// </summary>
    public ICatalog? CurrentCatalog { get; private set; }

    public void WeakSubscribe(IObserver<ICatalog> observer)
    {
        observableDelegate.WeakSubscribe(observer, CurrentCatalog);
    }

    public void Subscribe(IObserver<ICatalog> observer)
    {
        observableDelegate.Subscribe(observer, CurrentCatalog);
    }

    public void Unsubscribe(IObserver<ICatalog> observer)
    {
        observableDelegate.Unsubscribe(observer);
    }

    public void Update(System.Globalization.CultureInfo value)
    {
        // A new catalog is built on every culture change. The relative locale path is resolved
        // against the process's current directory.
        CurrentCatalog = new Catalog(domain, "./locale", value);
        observableDelegate.NotifyObservers(CurrentCatalog);
    }
}
