namespace Cybevel.Hardware.Devices.Requirements
{
    /// <summary>
    /// Reasons a device can fail a test setup's hardware needs. Unspecified is 0, so a default
    /// value means no specific reason.
    /// </summary>
    public enum ERDPRequirementFailureReason
    {
        /// <summary>
        /// Use when none of the other failure reasons apply.
        /// Similar to <seealso cref="System.Net.Sockets.SocketError.Other"/> and
        /// <seealso cref="System.Net.Sockets.SocketError.Unknown"/>.
        /// </summary>
        Unspecified = 0,

        MissingRequiredWavelength,

        InsufficientChannels,

        MultipleCamerasNotSupported,

        /// <summary>
        /// Used when the number of cameras does not match the number of RDSP detectors.
        /// </summary>
        CameraCountMismatchWithRDSPDetectors,

        RDSPDetectorsMissingCameras
    }
}
