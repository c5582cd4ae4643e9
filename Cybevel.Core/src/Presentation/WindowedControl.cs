/*
 * A user control that finds its hosting window once it is loaded and publishes it through
 * PropertyChanged, so bindings on ParentWindow update when the window becomes known.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    public class WindowedControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public WindowedControl()
        {
            // ParentWindow stays null until Loaded, because the control is not inside a window's
            // tree before then.
            parent = null;
            Loaded += WindowedControl_Loaded;
        }

        private void WindowedControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow walks up to the hosting window. WPF can raise Loaded again after
            // the control is re-added to a tree, which refreshes the value.
            ParentWindow = Window.GetWindow(this);
        }

        public Window ParentWindow
        {
            get
            {
                return parent;
            }

            private set
            {
                parent = value;
                NotifyPropertyChanged(nameof(ParentWindow));
            }
        }

        private Window parent;
    }
}
