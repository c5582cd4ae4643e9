using NGettext;

namespace Cybevel.Core.Localization
{
    /// <summary>
    /// A service that provides the current localization catalog, which covers user-facing strings such as error messages.
    /// Changing catalog should trigger a complete refresh of the UI.
    /// </summary>
    public interface ICatalogProvider : IObservable<ICatalog>
    {
        /// <summary>
        /// Gets the currently selected catalog.
        /// </summary>
        public ICatalog CurrentCatalog { get; }
    }
}
