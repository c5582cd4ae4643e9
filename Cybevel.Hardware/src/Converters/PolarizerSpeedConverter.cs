using Cybevel.Core.Converters;
using Cybevel.Hardware.Devices.Polarization;
using System;


namespace Cybevel.Hardware.Converters
{
    /// <summary>
    /// Performs bi-directional conversions between PCU frequencies expressed as an enum and PCU frequencies
    /// expressed as a string.
    /// </summary>
    internal class PolarizerSpeedConverter : IEnumConverter<EPolarizerSpeed>
    {
        #region Public Methods

        /// <summary>
        /// Converts the given polarization rotation speed string to the corresponding PCU polarization rotation speed enum.
        /// </summary>
        /// <param name="value">A string representation of the polarization rotation speed, for example "1".</param>
        /// <returns>The polarization rotation speed enum.</returns>
        public EPolarizerSpeed ToEnum(string value)
        {
            // The match is exact and case-sensitive, so " 1" or "01" is rejected; a null value
            // also falls to the default and throws.
            switch (value)
            {
                // Codes rise with speed: "1" is 2.5 Hz, "2" is 5 Hz and "3" is 10 Hz, the inverse
                // of ToString below.
                case "1":
                    return EPolarizerSpeed.Speed_2_5Hz;
                case "2":
                    return EPolarizerSpeed.Speed_5Hz;
                case "3":
                    return EPolarizerSpeed.Speed_10Hz;
                default:
                    throw new ArgumentException("Value has no matching polarizer speed.");
            }
        }

        #endregion

        #region IEnumConverter<PolarizerSpeed> Members

        /// <summary>
        /// Converts the given polarization rotation speed enum to the corresponding PCU rotation speed string representation.
        /// </summary>
        /// <param name="value">An enum describing a polarizer frequency.</param>
        /// <returns>A string representation of the polarization rotation speed frequency, for example "1".</returns>
        public string ToString(EPolarizerSpeed value)
        {
            // Each case must mirror ToEnum so that a round trip returns the same value; a new enum
            // member needs a case in both methods.
            switch (value)
            {
                case EPolarizerSpeed.Speed_2_5Hz:
                    return "1";
                case EPolarizerSpeed.Speed_5Hz:
                    return "2";
                case EPolarizerSpeed.Speed_10Hz:
                    return "3";
                // An undefined value cast to the enum reaches this branch.
                default:
                    throw new NotImplementedException("Support for the specified polarizer speed has not been implemented.");
            }
        }

        #endregion
    }
}
