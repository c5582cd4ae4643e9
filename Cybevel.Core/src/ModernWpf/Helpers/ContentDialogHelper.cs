using ModernWpf.Controls;
using System.Windows;

namespace Cybevel.Core.ModernWpf.Helpers;

/// <summary>
/// Attached IsOpen property that shows or hides a ContentDialog from a binding.
/// </summary>
public class ContentDialogHelper
{
    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.RegisterAttached(
            "IsOpen",
            typeof(bool),
            typeof(ContentDialogHelper),
            new PropertyMetadata(false, null, OnCoerceValue));

    public static bool GetIsOpen(ContentDialog contentDialog)
    {
        return (bool)contentDialog.GetValue(IsOpenProperty);
    }

    public static void SetIsOpen(ContentDialog contentDialog, bool value)
    {
        contentDialog.SetValue(IsOpenProperty, value);
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ContentDialog contentDialog = (ContentDialog)d;

        if ((bool)e.NewValue)
        {
            // The task from ShowAsync is not awaited, so the setter returns as soon as the dialog
            // is shown.
            contentDialog.ShowAsync();
        }
        else
        {
            contentDialog.Hide();
        }
    }

    private static object OnCoerceValue(DependencyObject d, object baseValue)
    {
        ContentDialog contentDialog = (ContentDialog)d;

        // Coercion runs on every set, even one that does not change the value, so the dialog is
        // shown or hidden from here alone; no change callback is registered to do it twice.
        OnIsOpenChanged(d, new DependencyPropertyChangedEventArgs(IsOpenProperty, false, baseValue));

        return baseValue;
    }
}
