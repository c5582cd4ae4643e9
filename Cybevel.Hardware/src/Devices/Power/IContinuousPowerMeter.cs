namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Interface for CYBEVEL power meter that reads any wavelength of its continuous range.
	/// </summary>
	public interface IContinuousPowerMeter : IPowerMeter
	{
	}
}
