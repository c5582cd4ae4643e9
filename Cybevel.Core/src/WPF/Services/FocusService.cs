using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cybevel.Core.WPF.Services
{
    /// <summary>
    /// Implements a service to focus elements on application launch and for manual focussing of elements.
    /// </summary>
    public class FocusService
    {
        /// <summary>
        /// The dependency property 'FocusIndex' exposes the element focus order.
        /// </summary>
        public static readonly DependencyProperty FocusIndexProperty = DependencyProperty.RegisterAttached("FocusIndex", typeof(int), typeof(FocusService), new PropertyMetadata(int.MinValue, OnFocusIndexChanged));

        /// <summary>
        /// Lazily created on first access without locking, which assumes all access comes from the
        /// UI thread.
        /// </summary>
        private static FocusService instance = null;

        /// <summary>
        /// Kept sorted by ascending FocusIndex; elements with equal indices stay in the order they
        /// were registered.
        /// </summary>
        private readonly List<UIElement> elements;
        private UIElement? focusedElement;

        private FocusService() 
        {
            elements = new List<UIElement>();
        }

        /// <summary>
        /// Gets the focus index of a <see cref="UIElement"/>.
        /// </summary>
        /// <param name="element">The <see cref="UIElement"/> for which the index is asked for.</param>
        /// <returns>The focus index of the element.</returns>
        public static int GetFocusIndex(UIElement element)
        {
            return (int)element.GetValue(FocusIndexProperty);
        }

        /// <summary>
        /// Sets the focus index of a <see cref="UIElement"/>.
        /// </summary>
        /// <param name="element">The <see cref="UIElement"/> for which the index is to be set.</param>
        /// <param name="value">The new focus index.</param>
        public static void SetFocusIndex(UIElement element, int value)
        {
            element.SetValue(FocusIndexProperty, value);
        }

        /// <summary>
        /// Gets the singleton instance of <see cref="FocusService"/>. 
        /// The <see cref="FocusService"/> is a singleton because it manages the keyboard focus of the entire application.
        /// </summary>
        public static FocusService Current
        {
            get
            {
                if (instance == null) instance = new FocusService();
                return instance;
            }
        }

        /// <summary>
        /// Focuses the first valid element according to the focus index.
        /// </summary>
        public async void FocusFirstElement()
        {
            // Yielding lets pending layout and binding updates run first, so IsVisible, Text and
            // validation errors reflect the current state.
            await Dispatcher.Yield();

            // focus first valid element
            UIElement? firstElement = elements.FirstOrDefault(element => (element is not TextBox && element.IsEnabled) || (element is TextBox && ((TextBox)element).IsEnabled && ((TextBox)element).IsVisible && ((TextBox)element).Visibility == Visibility.Visible && (string.IsNullOrEmpty(((TextBox)element).Text) || Validation.GetErrors(((TextBox)element))!.Any())));
            if (firstElement != null)
            {
                Keyboard.Focus(firstElement!);
            }
        }

        /// <summary>
        /// Focuses the next element of the one currently focussed.
        /// <see cref="TextBox"/>es are only focussed if they are empty or hold validation errors.
        /// </summary>
        public async void FocusNextElement()
        {
            int startIndex = 0;
            await Dispatcher.Yield();

            // If the focused element is not registered, IndexOf returns -1 and the search starts
            // at index 0.
            if (focusedElement != null) startIndex = elements.IndexOf(focusedElement) + 1;
            for (int i = startIndex; i < elements.Count(); i++)
            {
                if ((elements[i] is not TextBox && elements[i].IsEnabled) || (elements[i] is TextBox && ((TextBox)elements[i]).IsEnabled && ((TextBox)elements[i]).IsVisible && ((TextBox)elements[i]).Visibility == Visibility.Visible && (string.IsNullOrEmpty(((TextBox)elements[i]).Text) || Validation.GetErrors(((TextBox)elements[i]))!.Any())))
                {
                    Keyboard.Focus(elements[i]);
                    return;
                }
            }

            // The wrap-around stops before startIndex - 1, the currently focused element, so focus
            // is never moved back onto it. Example: with 5 elements and index 2 focused, the first
            // loop checks 3 and 4, and this loop checks 0 and 1.
            for (int i = 0; i < startIndex - 1; i++)
            {
                if ((elements[i] is not TextBox && elements[i].IsEnabled) || (elements[i] is TextBox && ((TextBox)elements[i]).IsEnabled && ((TextBox)elements[i]).IsVisible && ((TextBox)elements[i]).Visibility == Visibility.Visible && (string.IsNullOrEmpty(((TextBox)elements[i]).Text) || Validation.GetErrors(((TextBox)elements[i]))!.Any())))
                {
                    Keyboard.Focus(elements[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Focuses a single element.
        /// </summary>
        /// <param name="element">The element to be focussed.</param>
        /// <param name="fallbackElement">If the element is not focussed, focus this element instead.</param>
        public async Task FocusElement(UIElement? element, UIElement? fallbackElement)
        {
            await Dispatcher.Yield();
            if(element != null && element.IsEnabled && element.IsVisible)
            {
                Keyboard.Focus(element);
            }
            else if(fallbackElement != null && fallbackElement.IsEnabled && fallbackElement.IsVisible)
            {
                Keyboard.Focus(fallbackElement);
            }
        }

        private static void Element_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Tracks the element that last received focus, which is the starting point for
            // FocusNextElement.
            Current.focusedElement = (UIElement)sender;
        }

        private static void Element_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only clears the field if the element losing focus is the tracked one, so a late
            // event from another element does not wipe it.
            if (sender == Current.focusedElement)
            {
                Current.focusedElement = null;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            if (!Current.elements.Contains(element))
            {
                int focusIndex = GetFocusIndex(element);
                OnFocusIndexChanged(element, new DependencyPropertyChangedEventArgs(FocusIndexProperty, focusIndex, focusIndex));
            }
        }

        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            UIElement element = (UIElement)sender;
            element.GotKeyboardFocus -= Element_GotKeyboardFocus;
            element.LostKeyboardFocus -= Element_LostKeyboardFocus;
            Current.elements.Remove(element);
            if (Current.focusedElement == element)
            {
                Current.focusedElement = null;
            }
        }

        /// <summary>
        /// Registers an element in the focus order according to its new focus index.
        /// </summary>
        public static void OnFocusIndexChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)dependencyObject;

            int newFocusIndex = (int)e.NewValue;
            // On re-index, the element is unhooked and removed first, so it is never listed twice
            // and never gets duplicate handlers.
            if (Current.elements.Contains(element))
            {
                element.GotKeyboardFocus -= Element_GotKeyboardFocus;
                element.LostKeyboardFocus -= Element_LostKeyboardFocus;
                Current.elements.Remove(element);
            }

            if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.Loaded -= Element_Loaded;
                frameworkElement.Loaded += Element_Loaded;
                frameworkElement.Unloaded -= Element_Unloaded;
                frameworkElement.Unloaded += Element_Unloaded;
            }

            // The element goes after the last one with an index less than or equal to its own.
            // Example: for indices [1, 3, 3, 5] and a new index of 3, it is inserted at position
            // 3, just before 5.
            int index = Current.elements.FindLastIndex(elementToCompare => FocusService.GetFocusIndex(elementToCompare) <= newFocusIndex);
            // No smaller or equal index exists, so the element goes to the front of the list.
            if (index == -1)
            {
                element.GotKeyboardFocus += Element_GotKeyboardFocus;
                element.LostKeyboardFocus += Element_LostKeyboardFocus;
                Current.elements.Insert(0, element);
            }
            else
            {
                element.GotKeyboardFocus += Element_GotKeyboardFocus;
                element.LostKeyboardFocus += Element_LostKeyboardFocus;
                Current.elements.Insert(index + 1, element);
            }
        }
    }
}
