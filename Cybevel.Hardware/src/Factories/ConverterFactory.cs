/*
 * Public entry point for converters that need localized text. Each constructor builds its own
 * catalog provider through CatalogProviderFactory, with the default or a supplied culture service,
 * and every converter it creates shares that provider.
 */
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Converters;

namespace Cybevel.Hardware.Factories
{
    public class ConverterFactory
    {
        private readonly ICatalogProvider catalogProvider;
        public ConverterFactory()
        {
            var factory = new CatalogProviderFactory();
            catalogProvider = factory.CreateCatalogProvider();
        }

        public ConverterFactory(ICultureService cultureService)
        {
            var factory = new CatalogProviderFactory();
            catalogProvider = factory.CreateCatalogProvider(cultureService);
        }

        public FiberTypeToStringConverter CreateFiberTypeToStringConverter()
        {
            return new FiberTypeToStringConverter(catalogProvider);
        }
    }
}
