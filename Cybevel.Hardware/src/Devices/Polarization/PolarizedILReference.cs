/*
 * Holds one reference entry identified by detector, wavelength, switch channels and polarization
 * state, with a Value that callers can fill in later.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Hardware.Devices.Polarization
{
    internal class PolarizedILReference
    {
        public PolarizedILReference(int detector, int wavelength, IEnumerable<int> channels, EPolarizationState polarizationState)
        {
            Detector = detector;
            Wavelength = wavelength;
            // ToList copies the channels into a new list, so later changes to the caller's
            // sequence don't affect it.
            SwitchChannels = channels.ToList();
            PolarizationState = polarizationState;
        }

        public int Detector { get; private set; }

        public int Wavelength { get; private set; }

        public List<int> SwitchChannels { get; private set; }

        public EPolarizationState PolarizationState { get; private set; }

        /// <summary>
        /// Stays 0 until a caller assigns it.
        /// </summary>
        public double Value { get; set; }
    }
}
