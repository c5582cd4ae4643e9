namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Internal extension point used by RDP wrappers that need to expose mapping-status
	/// details from a concrete implementation.
	/// </summary>
	internal interface IInternalRDP
	{
		/// <summary>
		/// Gets a value indicating whether a segmented mapping pass is currently in progress.
		/// </summary>
		bool SegmentedMappingInProgress { get; }

		/// <summary>
		/// Gets a value indicating whether a multi-cable mapping pass is currently in progress.
		/// </summary>
		bool MultiCableMappingInProgress { get; }
	}
}
