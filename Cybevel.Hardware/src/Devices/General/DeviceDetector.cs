#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

using Cybevel.Hardware.Devices.Modular.Modules;
using System;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// Represents a device detector (e.g. photo diode).
    /// </summary>
    public class DeviceDetector : IModule
    {
        internal DeviceDetector(int index, Version firmwareVersion)
        {
            Index = index;
            // A null firmware version is rejected here, so FirmwareVersion is never null on any
            // detector.
            FirmwareVersion = firmwareVersion ?? throw new ArgumentNullException(nameof(firmwareVersion), "The detector firmware version cannot be null.");
            // A plain detector is never RDSP; only the derived type can set the flag.
            IsRDSP = false;
        }

        #region --- IModule members ---

        /// <summary>
        /// The index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Indicates whether this is an RDSP module. An RDSP module cannot be coupled with an OPM or TLS module, i.e. a TLS or OPM module cannot control an RDSP module.
        /// </summary>
        public virtual bool IsRDSP { get; protected set; }

        /// <summary>
        /// The module's firmware version.
        /// </summary>
        public Version FirmwareVersion { get; private set; }
        #endregion
    }

    /// <summary>
    /// Represents a device detector (e.g. photo diode) with serial number.
    /// </summary>
    public class DeviceDetectorWithSerialNumber : DeviceDetector
    {
        internal DeviceDetectorWithSerialNumber(int index, string serialNumber, Version firmwareVersion, bool isRDSP) : base(index, firmwareVersion)
        {
            // The base constructor has already run, so the index and firmware version are checked
            // before the serial number.
            SerialNumber = serialNumber ?? throw new ArgumentNullException(nameof(serialNumber), "The detector serial number cannot be null.");
            IsRDSP = isRDSP;
            // An empty or whitespace-only serial number is rejected after the null check; the
            // stored value is left untrimmed.
            if (SerialNumber.Trim().Length == 0)
            {
                throw new ArgumentException("Invalid serial number. The detector serial number cannot be empty or whitespace.", nameof(serialNumber));
            }
        }

        #region --- IModule members ---

        /// <summary>
        /// The serial number.
        /// </summary>
        public string SerialNumber { get; private set; }
        #endregion
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
