using System;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    public class FiberTypeToStringConverter
    {
        #region Private Fields

        private readonly ICatalogProvider catalogProvider;

        #endregion

        public FiberTypeToStringConverter(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// Only SingleMode, Multimode and Unknown have display text; Panda, BowTie and Flex reach
        /// the default branch and throw even though FiberTypeConverter accepts them.
        /// </summary>
        public string Convert(EFiberType fiberType, bool capitalize, bool translate = true)
        {
            // With translate true the text is a catalog key looked up in the current language;
            // with translate false the same English text is returned as is.
            switch (fiberType)
            {
                case EFiberType.SingleMode:
                    // Capitalized and lower-case forms are separate catalog keys, so each needs
                    // its own translation entry.
                    if (translate)
                    {
                        if (capitalize)
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("Single Mode");
                        }
                        else
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("single mode");
                        }
                    }
                    else
                    {
                        if (capitalize)
                        {
                            return "Single Mode";
                        }
                        else
                        {
                            return "single mode";
                        }
                    }
                case EFiberType.Multimode:
                    if (translate)
                    {
                        if (capitalize)
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("Multimode");
                        }
                        else
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("multimode");
                        }
                    }
                    else
                    {
                        if (capitalize)
                        {
                            return "Multimode";
                        }
                        else
                        {
                            return "multimode";
                        }
                    }
                case EFiberType.Unknown:
                    if (translate)
                    {
                        if (capitalize)
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("Unknown");
                        }
                        else
                        {
                            return this.catalogProvider.CurrentCatalog.GetString("unknown");
                        }
                    }
                    else
                    {
                        if (capitalize)
                        {
                            return "Unknown";
                        }
                        else
                        {
                            return "unknown";
                        }
                    }
                default:
                    throw new NotImplementedException("Unimplemented fiber type.");
            }
        }
    }
}
