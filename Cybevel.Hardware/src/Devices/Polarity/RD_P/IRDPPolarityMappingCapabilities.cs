namespace Cybevel.Hardware.Devices.Polarity.RD_P
{
	/// <summary>
	/// Declares whether an RDP implementation supports using the hardware-driven
	/// <c>MapPolarity</c> path (as opposed to the image-driven
	/// <c>StartMappingPolarity</c> / <c>CollectOutputMappingData</c> /
	/// <c>EndMappingPolarity</c> / <c>ProcessMappingData</c> path).
	/// </summary>
	internal interface IRDPPolarityMappingCapabilities
	{
		/// <summary>
		/// Gets a value indicating whether this RDP implementation supports
		/// hardware-driven polarity mapping via the <c>MapPolarity</c> family of methods.
		/// </summary>
		bool SupportsMapPolarityOperation { get; }
	}
}
