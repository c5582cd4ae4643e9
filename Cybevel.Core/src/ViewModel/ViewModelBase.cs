/*
 * Base for view models that supplies an abstract display name, overridable navigation hooks that
 * complete at once, and INotifyDataErrorInfo validation. Derived classes record messages with
 * AddError and ClearErrors. These keep a map from property name to message list and raise
 * ErrorsChanged so bound views query GetErrors again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Core.ViewModel;

public abstract class ViewModelBase : ObservableRecipient, IViewModel, INotifyDataErrorInfo
{
    public abstract string Name { get; }

    #region Constructor
    public ViewModelBase()
    {
        propertyToErrorsMap = new Dictionary<string, List<string>>();
    }
    #endregion Constructor

    #region View Model Backing 
    // --- Validation ---
    private readonly Dictionary<string, List<string>> propertyToErrorsMap;
    /// <summary>
    /// True while any property has an entry. Entries are only created together with a message and
    /// are removed whole, so no empty lists linger.
    /// </summary>
    public bool HasErrors => propertyToErrorsMap.Any();
    /// <summary>
    /// Default no-op; returning a completed task lets callers await any view model the same way.
    /// </summary>
    public virtual Task HandleNavigatingFromAsync(bool isForwardNavigation, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
    public virtual Task HandleNavigatingToAsync(bool isForwardNavigation, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
    #endregion View Model Backing

    #region INotifyDataErrorInfo
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public void NotifyErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    /// <summary>
    /// CallerMemberName fills in the calling member's name when this is called from a property
    /// setter with no argument.
    /// </summary>
    public void NotifyPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(propertyName);
    }

    public IEnumerable GetErrors(string? propertyName)
    {
        if (propertyName != null && propertyToErrorsMap.ContainsKey(propertyName))
        {
            // Hands out the stored list itself, so later AddError calls for this property change
            // the same list.
            return propertyToErrorsMap[propertyName];
        }
        //fall through to null if no errors or no errors for this property
        return null;
    }


    protected void ClearErrors(string propertyName)
    {
        if(propertyToErrorsMap.ContainsKey(propertyName))
        {
            propertyToErrorsMap.Remove(propertyName);
            // Raised only when something was removed, so clearing a property that has no errors is
            // silent.
            NotifyErrorsChanged(propertyName);
        }
    }

    protected void AddError(string propertyName, string error)
    {
        if(!propertyToErrorsMap.ContainsKey(propertyName))
        {
            propertyToErrorsMap.Add(propertyName, new List<string>());
        }

        propertyToErrorsMap[propertyName].Add(error);
        NotifyErrorsChanged(propertyName);
    }
    #endregion INotifyDataErrorInfo
}
