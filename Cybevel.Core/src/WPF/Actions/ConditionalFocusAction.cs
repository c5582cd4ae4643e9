/*
 * XAML trigger action that chooses between two element pairs depending on a bindable boolean. When
 * its trigger fires, Invoke reads Condition and passes the chosen primary element and its optional
 * fallback to FocusService.Current.FocusElement, then awaits that call. All inputs are dependency
 * properties, so they can be bound or set in markup.
 */
using Microsoft.Xaml.Behaviors;
using Cybevel.Core.WPF.Services;
using System.Windows;

namespace Cybevel.Core.WPF.Actions;

public class ConditionalFocusAction : TriggerAction<DependencyObject>
{
    public UIElement ElementToFocusIfTrue
    {
        get { return (UIElement)GetValue(ElementToFocusIfTrueProperty); }
        set { SetValue(ElementToFocusIfTrueProperty, value); }
    }
    public static readonly DependencyProperty ElementToFocusIfTrueProperty =
        DependencyProperty.Register(nameof(ElementToFocusIfTrue), typeof(UIElement), typeof(ConditionalFocusAction));

    /// <summary>
    /// Nullable, unlike the primary element, and passed along as null when it is not set.
    /// </summary>
    public UIElement? FallbackElementToFocusIfTrue
    {
        get { return (UIElement?)GetValue(FallbackElementToFocusIfTrueProperty); }
        set { SetValue(FallbackElementToFocusIfTrueProperty, value); }
    }
    public static readonly DependencyProperty FallbackElementToFocusIfTrueProperty =
        DependencyProperty.Register(nameof(FallbackElementToFocusIfTrue), typeof(UIElement), typeof(ConditionalFocusAction));

    public UIElement ElementToFocusIfFalse
    {
        get { return (UIElement)GetValue(ElementToFocusIfFalseProperty); }
        set { SetValue(ElementToFocusIfFalseProperty, value); }
    }
    public static readonly DependencyProperty ElementToFocusIfFalseProperty =
        DependencyProperty.Register(nameof(ElementToFocusIfFalse), typeof(UIElement), typeof(ConditionalFocusAction));

    public UIElement? FallbackElementToFocusIfFalse
    {
        get { return (UIElement?)GetValue(FallbackElementToFocusIfFalseProperty); }
        set { SetValue(FallbackElementToFocusIfFalseProperty, value); }
    }
    public static readonly DependencyProperty FallbackElementToFocusIfFalseProperty =
        DependencyProperty.Register(nameof(FallbackElementToFocusIfFalse), typeof(UIElement), typeof(ConditionalFocusAction));

    public bool Condition
    {
        get { return (bool)GetValue(ConditionProperty); }
        set { SetValue(ConditionProperty, value); }
    }
    /// <summary>
    /// Registered without metadata, so an unset Condition defaults to false and the false pair is
    /// used.
    /// </summary>
    public static readonly DependencyProperty ConditionProperty =
        DependencyProperty.Register(nameof(Condition), typeof(bool), typeof(ConditionalFocusAction));

    /// <summary>
    /// Declared async void because TriggerAction.Invoke returns void, so the trigger does not wait
    /// for the focus call to finish.
    /// </summary>
    protected override async void Invoke(object parameter)
    {
        if(Condition)
        {
            await FocusService.Current.FocusElement(ElementToFocusIfTrue, FallbackElementToFocusIfTrue);
            // Returning here stops the false pair from also being handed on after the true pair.
            return;
        }

        await FocusService.Current.FocusElement(ElementToFocusIfFalse, FallbackElementToFocusIfFalse);
    }
}
