using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Hardware.Devices.Power
{
    /// <summary>
    /// An insertion loss reference taken on a detector at a wavelength through the given switch
    /// channels.
    /// </summary>
    internal class ILReference
    {
        public ILReference(int detector, int wavelength, IEnumerable<int> channels)
        {
            Detector = detector;
            Wavelength = wavelength;
            SwitchChannels = channels.ToList();
        }

        public int Detector { get; private set; }

        public int Wavelength { get; private set; }

        public List<int> SwitchChannels { get; private set; }

        public double Value { get; set; }
    }
}
