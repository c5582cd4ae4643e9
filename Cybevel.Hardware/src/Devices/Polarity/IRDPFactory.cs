using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.ReturnLoss;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Interface for RDP factory.
	/// </summary>
	public interface IRDPFactory
	{
		/// <summary>
		/// Creates an RDP with an RLM.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDP(IRLM rlm);

		/// <summary>
		/// Creates an RDP with an RLM using a camera from a specified list.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <param name="cameras">The camera list.</param>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDP(IRLM rlm, IReadOnlyList<CameraRecord> cameras);

		/// <summary>
		/// Creates an RDP with a PTM.
		/// </summary>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDP(IPTM ptm);

		/// <summary>
		/// Creates an RDP using a camera from a specified list and a PTM.
		/// </summary>
		/// <param name="ptm">The PTM.</param>
		/// <param name="cameras">The camera list.</param>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDP(IPTM ptm, IReadOnlyList<CameraRecord> cameras);

		/// <summary>
		/// Creates an RDP with an external source.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="numberOfChannels">The number of channels.</param>
		/// <param name="lossCompensationConfiguration">The loss compensation configuration.</param>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM);

		/// <summary>
		/// Creates an RDP with an external source using a camera from a specified list.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="numberOfChannels">The number of channels.</param>
		/// <param name="cameras">The camera list.</param>
		/// <param name="lossCompensationConfiguration">The loss compensation configuration.</param>
		/// <returns>The RDP composite device.</returns>
		IRDP CreateRDPWithExternalSource(int wavelength, int numberOfChannels, IReadOnlyList<CameraRecord> cameras, ELossCompensationConfiguration lossCompensationConfiguration = ELossCompensationConfiguration.RLM);

		/// <summary>
		/// Checks for camera.
		/// </summary>
		/// <returns>Whether a camera can be retrieved.</returns>
		bool CheckForCamera();

		/// <summary>
		/// Checks whether an RLM meets the RDP mapping hardware requirements.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <returns>Whether the RLM meets the RDP mapping hardware requirements.</returns>
		bool CheckIfRLMMeetsHardwareRequirements(IRLM rlm);

		/// <summary>
		/// Checks whether an RLM and cameras meet the RDP mapping hardware requirements.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <param name="cameras">The cameras.</param>
		/// <returns>Whether the RLM and cameras meet the RDP mapping hardware requirements.</returns>
		bool CheckIfRLMMeetsHardwareRequirements(IRLM rlm, IReadOnlyList<CameraRecord> cameras);

		/// <summary>
		/// Checks whether an RLM meets the RDP mapping hardware requirements and returns detailed validation results.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <returns>The detailed hardware requirement evaluation result.</returns>
		Cybevel.Hardware.Devices.Requirements.HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm);

		/// <summary>
		/// Checks whether an RLM and cameras meet the RDP mapping hardware requirements and returns detailed validation results.
		/// </summary>
		/// <param name="rlm">The RLM.</param>
		/// <param name="cameras">The cameras.</param>
		/// <returns>The detailed hardware requirement evaluation result.</returns>
		Cybevel.Hardware.Devices.Requirements.HardwareRequirementsEvaluationResult<ERDPRequirementFailureReason> CheckIfRLMMeetsHardwareRequirementsWithDetails(IRLM rlm, IReadOnlyList<CameraRecord> cameras);

		/// <summary>
		/// Gets a list of all cameras.
		/// Number of visible cameras equals length of list. If length returned is not 1, then
		/// there are multiple or no cameras.
		/// </summary>
		/// <returns>The cameras.</returns>
		IReadOnlyList<CameraRecord> GetCameras();
	}
}
