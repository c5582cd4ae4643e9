/*
 * Page counterpart of WindowedControl: it records the window hosting the page when the page loads
 * and raises PropertyChanged for ParentWindow so that bindings see the change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Cybevel.Core.Presentation
{
    public class WindowedPage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public WindowedPage()
        {
            // Null until the page is loaded, so any code that reads ParentWindow earlier, such as
            // in the constructor, gets no window.
            parent = null;
            Loaded += WindowedPage_Loaded;
        }

        private void WindowedPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded event, so the value follows the window hosting the page at that
            // moment.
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
