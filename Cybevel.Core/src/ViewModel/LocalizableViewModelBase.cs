using NGettext;
using Cybevel.Core.Localization;
using System;

namespace Cybevel.Core.ViewModel;

/// <summary>
/// Refreshes views when the active catalog changes by raising PropertyChanged for Name.
/// </summary>
public abstract class LocalizableViewModelBase : ViewModelBase, IObserver<ICatalog>
{
    protected ICatalogProvider catalogProvider;

    public LocalizableViewModelBase(ICatalogProvider catalogProvider)
    {
        this.catalogProvider = catalogProvider;
        this.catalogProvider.WeakSubscribe(this);
    }

    /// <summary>
    /// Overrides should call the base method, or the Name notification is lost.
    /// </summary>
    public virtual void Update(ICatalog value)
    {
        //notify change to property 'Name' (this should trigger additional change notifications upstream of the view model)
        //this allows us to auto refresh views to the currently active language when it changes
        OnPropertyChanged(nameof(Name));
    }
}
