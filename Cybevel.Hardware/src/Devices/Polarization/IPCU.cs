using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Interface for CYBEVEL polarization controller unit: a polarization controller with input
	/// channels and switches.
	/// </summary>
	public interface IPCU : ICybevelDevice, IPolarizationController, ISwitchController, IDeviceWithInputs, IDevice<EPCUModel>
	{
	}
}
