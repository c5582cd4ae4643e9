/*
 * Builds CatalogProvider instances bound to the fixed "Cybevel.Hardware" domain, using either a
 * new CultureService or a culture service passed in by the caller.
 */
using NGettext;
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Factories
{
    internal class CatalogProviderFactory
    {
        private readonly string domain = "Cybevel.Hardware";
        public CatalogProvider CreateCatalogProvider()
        {
            return new CatalogProvider(domain, new CultureService());
        }

        public CatalogProvider CreateCatalogProvider(ICultureService cultureService)
        {
            return new CatalogProvider(domain, cultureService);
        }
    }
}
