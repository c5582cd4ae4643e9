using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Cybevel.Core.WPF.Helpers
{
    /// <summary>
    /// This helper class allows the binding of a <see cref="ButtonBase.Command"/> with a custom
    /// command parameter.
    /// </summary>
    public static class ButtonCommandHelper
    {
        /// <summary>
        /// Identifies the CommandParameter attached property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter", typeof(object), typeof(ButtonCommandHelper),
                new PropertyMetadata(OnCommandParameterChanged));


        /// <summary>
        /// Gets the command parameter.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <returns></returns>
        public static object GetCommandParameter(ButtonBase button)
        {
            return button.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Sets the command parameter.
        /// </summary>
        /// <param name="button">The button.</param>
        /// <param name="value">The value.</param>
        public static void SetCommandParameter(ButtonBase button, object value)
        {
            button.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase button = (ButtonBase)d;
            // Setting the parameter alone does not make the button query CanExecute again.
            button.CommandParameter = e.NewValue;
            ICommand command = button.Command;
            // Clearing and reassigning the command makes the button query CanExecute again with
            // the new parameter, so its enabled state follows the parameter. Command must be set
            // for this to have any effect.
            button.Command = null;
            button.Command = command;
        }
    }
}
