/*
 * Creates CatalogProviders for a given gettext domain, all bound to the culture service passed to
 * the factory.
 */
using Cybevel.Core.Globalization;

namespace Cybevel.Core.Localization;

public class CatalogProviderFactory
{
    private readonly ICultureService cultureService;

    public CatalogProviderFactory(ICultureService cultureService)
    {
        this.cultureService = cultureService;
    }

    public CatalogProvider CreateCatalogProvider(string domain)
    {
        return new CatalogProvider(domain, cultureService);
    }
}
