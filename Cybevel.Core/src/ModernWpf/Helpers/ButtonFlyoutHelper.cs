using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Cybevel.Core.ModernWpf.Helpers;

/// <summary>
/// Attached IsOpen property that opens and closes a button's ModernWpf flyout from a binding and
/// writes the flyout's own open and close state back to it.
/// </summary>
public static class ButtonFlyoutHelper
{
    /// <summary>
    /// Maps each flyout to its button so the Opened and Closed handlers, which only receive the
    /// flyout, can reach the button; an entry is added once per flyout and is held only as long as
    /// the flyout is alive, so a closed window's buttons and flyouts can be collected.
    /// </summary>
    private static readonly ConditionalWeakTable<FlyoutBase, Button> flyoutButtonMap = new();

    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.RegisterAttached(
            "IsOpen",
            typeof(bool),
            typeof(ButtonFlyoutHelper),
            new PropertyMetadata(false, OnIsOpenChanged, OnCoerceValue));

    public static bool GetIsOpen(Button button)
    {
        return (bool)button.GetValue(IsOpenProperty);
    }

    public static void SetIsOpen(Button button, bool value)
    {
        button.SetValue(IsOpenProperty, value);
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        Button button = (Button)d;
        FlyoutBase flyout = FlyoutService.GetFlyout(button);
        if (flyout == null)
        {
            return;
        }

        // While open only Closed is watched, and while closed only Opened, so each handler
        // reflects a real change back to the bound value.
        if ((bool)e.NewValue)
        {
            flyout.Opened -= FlyoutBase_Opened;
            flyout.Closed += FlyoutBase_Closed;
            flyout.ShowAt(button);
            // Only a Flyout has content to focus; any other FlyoutBase is shown without focusing.
            if (flyout is Flyout contentFlyout)
            {
                FocusContent(contentFlyout);
            }
        }
        else
        {
            flyout.Opened += FlyoutBase_Opened;
            flyout.Closed -= FlyoutBase_Closed;
            flyout.Hide();
        }
    }

    private static void FocusContent(Flyout flyout)
    {
        if (flyout.Content.Focusable)
        {
            flyout.Content.Focus();
        }
        else if (flyout.Content is Panel panel)
        {
            FocusPanelContent(panel);
        }
    }

    /// <summary>
    /// Depth-first search that focuses the first focusable leaf element and returns true once one
    /// has taken focus.
    /// </summary>
    private static bool FocusPanelContent(Panel panel)
    {
        foreach (UIElement child in panel.Children)
        {
            if (child is Panel childPanel)
            {
                if (FocusPanelContent(childPanel))
                {
                    return true;
                }
            }
            else if (child.Focusable)
            {
                child.Focus();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Coercion runs before the first change callback, so this is where a flyout is first paired
    /// with its button and given its handlers.
    /// </summary>
    private static object OnCoerceValue(DependencyObject d, object baseValue)
    {
        Button button = (Button)d;
        FlyoutBase flyout = FlyoutService.GetFlyout(button);

        if (flyout != null && !flyoutButtonMap.TryGetValue(flyout, out _))
        {
            flyoutButtonMap.Add(flyout, button);
            // Replays the change by hand for the first value, so a binding that starts as true
            // opens the flyout at once.
            OnIsOpenChanged(d, new DependencyPropertyChangedEventArgs(IsOpenProperty, false, baseValue));
        }

        return baseValue;
    }

    private static void FlyoutBase_Opened(object sender, object e)
    {
        flyoutButtonMap.TryGetValue((FlyoutBase)sender, out Button? button);
        SetIsOpen(button!, true);
    }

    private static void FlyoutBase_Closed(object sender, object e)
    {
        flyoutButtonMap.TryGetValue((FlyoutBase)sender, out Button? button);
        SetIsOpen(button!, false);
    }
}
