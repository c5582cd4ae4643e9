using System.Windows;

namespace Cybevel.Core.WPF.Helpers
{
    /// <summary>
    /// A proxy that allows binding to data where the data context is not inherited.
    /// It can be used when binding to a <see cref="DependencyObject"/>s within a <see cref="FrameworkElementFactory"/>.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// The underlying property that allows for binding is described by its <see cref="DependencyProperty"/> <see cref="SourceProperty"/>.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(object), typeof(BindingProxy));

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable requires CreateInstanceCore for cloning; because it derives from
            // Freezable, the proxy can take part in inherited data context when declared as a
            // resource.
            return new BindingProxy();
        }

        /// <summary>
        /// Gets or sets the binding source.
        /// </summary>
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
