/*
 * Pairs a settable double Value with a list of switch channel numbers, which is copied from the
 * given sequence when constructed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Hardware.Devices.ReturnLoss
{
    internal class RLReference
    {
        public RLReference(IEnumerable<int> channels)
        {
            SwitchChannels = channels.ToList();
        }

        public List<int> SwitchChannels { get; private set; }

        public double Value { get; set; }
    }
}
