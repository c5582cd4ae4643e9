namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// The polarization extinction ratio meter model.
	/// </summary>
	public enum EPEMModel
	{
		/// <summary>
		/// The PEM400.
		/// </summary>
		PEM400
	}
}
