using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Interface for CYBEVEL polarity measurement device including information about its model.
	/// </summary>
	/// <typeparam name="T">The enum type of the model of the device.</typeparam>
	public interface IPTM<out T> : IPTM, IDevice<T> where T : System.Enum
	{
	}
}
