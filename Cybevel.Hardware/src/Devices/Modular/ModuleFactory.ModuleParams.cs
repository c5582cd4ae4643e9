using System;
using System.Linq;
using Cybevel.Hardware.Converters;

namespace Cybevel.Hardware.Devices.Modular
{
    internal partial class ModuleFactory
    {
        /// <summary>
        /// Splits a module information reply into its module type and the fields after it. The
        /// first field names the module kind and the second the module type; a reply without a
        /// type field gives the default type and no fields. Without a converter the type is
        /// parsed by enum name, ignoring case, and unrecognised text gives the default type.
        /// </summary>
        internal static (TEnum, string[]) GetModuleParams<TEnum>(string[] info, IEnumConverter<TEnum>? converter)
            where TEnum : struct, Enum
        {
            if (info.Length < 2)
                return (default, Array.Empty<string>());

            TEnum moduleType;
            if (converter != null)
                moduleType = converter.ToEnum(info[1]);
            else if (!Enum.TryParse(info[1], true, out moduleType))
                moduleType = default;

            return (moduleType, info.Skip(2).ToArray());
        }
    }
}
