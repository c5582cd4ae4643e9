/*
 * Maps the interaction mode to a text flag where "0" is Remote and "1" is Local, through the
 * shared enum-converter interface.
 */
using System;
using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Converters
{
    internal class InteractionModeConverter : IEnumConverter<EInteractionMode>
    {
        public EInteractionMode ToEnum(string value)
        {
            // Note the ordering: "0" selects Remote, not Local, and any other input, including
            // null, throws ArgumentException.
            switch (value)
            {
                case "0":
                    return EInteractionMode.Remote;
                case "1":
                    return EInteractionMode.Local;
                default:
                    throw new ArgumentException("Value has no matching interaction mode.");
            }
        }

        public string ToString(EInteractionMode value)
        {
            switch (value)
            {
                case EInteractionMode.Remote:
                    return "0";
                case EInteractionMode.Local:
                    return "1";
                // Unnamed enum values, for example from an integer cast, throw here.
                default:
                    throw new NotImplementedException("Support for the specified interaction mode has not been implemented.");
            }
        }
    }
}
