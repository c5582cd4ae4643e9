using System.Globalization;

namespace Cybevel.Core.Globalization
{
    /// <summary>
    /// A service that holds the current culture and updates observers when it changes.
    /// </summary>
    public interface ICultureService : IObservable<CultureInfo>
    {
        /// <summary>
        /// Gets the current culture.
        /// </summary>
        public CultureInfo CurrentCulture { get; }

        /// <summary>
        /// Sets the current culture.
        /// </summary>
        /// <param name="culture">The new culture.</param>
        public void SetCulture(CultureInfo culture);
    }
}
