/*
 * Tests the catalog provider over a CultureService: with no catalog file it falls back to source
 * text, and a culture change reloads the catalog and pushes it to subscribers.
 */
using System.Globalization;
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using NGettext;

namespace Cybevel.Core.Tests;

public class LocalizationTests
{
    /// <summary>
    /// Records each catalog the provider pushes, in order.
    /// </summary>
    private sealed class CatalogObserver : Cybevel.Core.IObserver<ICatalog>
    {
        public List<ICatalog> Updates { get; } = new();
        public void Update(ICatalog value) => Updates.Add(value);
    }

    [Fact]
    public void Provider_WithoutCatalogFile_ReturnsUntranslatedTextWithArgumentsFilledIn()
    {
        // No catalog exists for this domain, yet arguments are still formatted into the source
        // text.
        var provider = new CatalogProviderFactory(new CultureService()).CreateCatalogProvider("no-such-domain");

        Assert.Equal("Connected to OPM 7", provider.CurrentCatalog!.GetString("Connected to {0} {1}", "OPM", 7));
        // With n = 3 the plural form is chosen; with n = 1 the singular.
        Assert.Equal("3 detectors", provider.CurrentCatalog!.GetPluralString("{0} detector", "{0} detectors", 3, 3));
        Assert.Equal("1 detector", provider.CurrentCatalog!.GetPluralString("{0} detector", "{0} detectors", 1, 1));
    }

    [Fact]
    public void SetCulture_ReloadsCatalogAndNotifiesProviderSubscribers()
    {
        var cultureService = new CultureService();
        var provider = new CatalogProviderFactory(cultureService).CreateCatalogProvider("app");
        var observer = new CatalogObserver();
        provider.Subscribe(observer);

        cultureService.SetCulture(new CultureInfo("fr-FR"));

        // One update on subscribe (the en-CA catalog), one for the culture change.
        Assert.Equal(2, observer.Updates.Count);
        Assert.Same(provider.CurrentCatalog, observer.Updates[1]);
        // Cast to the NGettext Catalog to read the culture it was loaded for.
        Assert.Equal("fr-FR", ((Catalog)provider.CurrentCatalog!).CultureInfo.Name);
        // Arguments are formatted with the catalog's culture.
        Assert.Equal("1,5", provider.CurrentCatalog!.GetString("{0}", 1.5));
        // Keeps the provider reachable until the assertions have run.
        GC.KeepAlive(provider);
    }
}
