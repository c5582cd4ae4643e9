using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Cybevel.Hardware.Devices.Backreflection
{
    /// <summary>
    /// Helper class that wavelength to switch channel and reference value.
    /// </summary>
    internal class BRReference
    {
        /// <summary>
        /// Holds one wavelength together with the switch channels that may carry it and its last
        /// known reference value.
        /// </summary>
        public BRReference(int wavelength, IEnumerable<int> channels)
        {
            Wavelength = wavelength;
            // Copies the channels into a new list, so later changes to the passed sequence do not
            // show here; a null sequence throws.
            SwitchChannels = channels.ToList();
        }

        /// <summary>
        /// Wavelength in nm.
        /// </summary>
        public int Wavelength { get; private set; }

        /// <summary>
        /// Legal swith channels that correspond to this wavelength.
        /// </summary>
        public List<int> SwitchChannels { get; private set; }

        /// <summary>
        /// Reference value in dB.
        /// </summary>
        public double Value { get; set; }
    }
}
