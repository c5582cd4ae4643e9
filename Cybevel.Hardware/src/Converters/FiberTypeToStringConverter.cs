/*
 * Turns an EFiberType value into a display word, choosing between a capitalized and a lower-case
 * form and between localized catalog text and fixed English. The only state is the catalog
 * provider given at construction. Each translated call reads its CurrentCatalog afresh, so a
 * language switch between calls shows up in the next result.
 */
using System;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    public class FiberTypeToStringConverter
    {
        #region Private Fields

        /// <summary>
        /// Read only on translated calls; the untranslated branches never touch it, so those paths
        /// work even when it was passed as null.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        #endregion

        public FiberTypeToStringConverter(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// Gives the display text of each fiber type; a value outside EFiberType throws.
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
                // Same two-by-two choice as above. For example, capitalize false with translate
                // false gives "multimode", while translate true passes the key "multimode" to the
                // current catalog.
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
                // Unknown is a real enum member with its own catalog keys, so it returns text
                // instead of reaching the throwing default.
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
                // The remaining cases use conditional expressions instead of nested ifs but make
                // the same choice. The plain English return is reached only when translate is
                // false, because the translated branch returns first.
                case EFiberType.Panda:
                    if (translate)
                    {
                        return capitalize ? this.catalogProvider.CurrentCatalog.GetString("Panda") : this.catalogProvider.CurrentCatalog.GetString("panda");
                    }
                    return capitalize ? "Panda" : "panda";
                case EFiberType.BowTie:
                    if (translate)
                    {
                        // The hyphen is part of the catalog key, so translations must be
                        // registered under exactly "Bow-tie" and "bow-tie".
                        return capitalize ? this.catalogProvider.CurrentCatalog.GetString("Bow-tie") : this.catalogProvider.CurrentCatalog.GetString("bow-tie");
                    }
                    return capitalize ? "Bow-tie" : "bow-tie";
                case EFiberType.Flex:
                    if (translate)
                    {
                        return capitalize ? this.catalogProvider.CurrentCatalog.GetString("Flex") : this.catalogProvider.CurrentCatalog.GetString("flex");
                    }
                    return capitalize ? "Flex" : "flex";
                // Hit by an integer cast to EFiberType that names no member, or by any member
                // without a case above. The exception is NotImplementedException, so callers
                // catching ArgumentException will not see it.
                default:
                    throw new NotImplementedException("Unimplemented fiber type.");
            }
        }
    }
}
