/*
 * Chooses the output switch index for a switch controller.
 */
using System.Linq;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Source
{
    internal class OutputSwitchIndexResolver
    {
        public int DetermineOuputSwitchIndex(ISwitchController device)
        {
            // Gives 1 when any switch has index 1; otherwise FirstOrDefault yields null and 0 is
            // returned.
            return device.Switches.FirstOrDefault(deviceSwitch => deviceSwitch.Index == 1)?.Index
                   ?? 0;
        }
    }
}
