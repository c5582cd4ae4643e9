/*
 * Performs the argument and state checks used while building an RD-P; each check throws with a
 * localized message from catalogProvider when it fails and returns otherwise. The camera-count
 * checks come in pairs: the InvalidOperationException form fits a list that RDPFactory has just
 * found on the system, and the ArgumentException form fits a list that the caller passed in.
 */
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using System;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Polarity
{
    internal class RDPFactoryExceptionDelegate
    {
        public RDPFactoryExceptionDelegate(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
        }

        public void ThrowExceptionIfDeviceUninitialized(IDevice device)
        {
            if (!device.IsInitialized)
            {
                // The device's Name fills both {0} placeholders, so the message names the RLM or
                // PTM that failed.
                throw new InvalidOperationException(
                    catalogProvider.CurrentCatalog.GetString("{0} is uninitialized. The {0} must be initialized before it can be used in an RD-P.", device.Name));
            }
        }

        public void ThrowArgumentExceptionIfInvalidWavelength(int wavelength)
        {
            // Only positive values pass: 0 or -5 throws and 1 passes; no upper bound is checked.
            if (wavelength < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid external source wavelength specified. Wavelength must be greater than 0."), nameof(wavelength));
            }
        }

        public void ThrowArgumentExceptionIfInvalidNumberOfChannels(int numberOfChannels)
        {
            // At least two channels are required: 1 throws and 2 passes.
            if (numberOfChannels < 2)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of RD-P channels specified. Number of channels must be greater than 1."), nameof (numberOfChannels));
            }
        }

        public void ThrowExceptionIfMultipleCamerasFoundForPTMRDP(IReadOnlyList<CameraRecord> cameras)
        {
            // The count is compared only against one, so an empty list passes this check.
            if (cameras.Count > 1)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Multiple RD-P cameras found on the system. Only one RD-P camera can be connected to the system for a PTM RD-P."));
            }
        }

        public void ThrowArgumentExceptionIfMultipleCamerasForPTMRDP(IReadOnlyList<CameraRecord> cameras)
        {
            if (cameras.Count > 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Multiple cameras not supported. Only one camera can be connected to the system for a PTM RD-P."), nameof (cameras));
            }
        }

        public void ThrowArgumentExceptionIfPTMisRDP(IPTM ptm)
        {
            // Rejects a PTM object that also implements IRDP, so an RD-P is never wrapped inside
            // another.
            if (ptm is IRDP)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Device is an RD-P. An RD-P cannot be created from another RD-P."));
            }
        }

        public void ThrowExceptionIfMultipleCamerasFoundForExternalSourceRDP(IReadOnlyList<CameraRecord> cameras)
        {
            if (cameras.Count > 1)
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Multiple RD-P cameras found on the system. Only one RD-P camera can be connected to the system for an external source RD-P."));
            }
        }

        public void ThrowArgumentExceptionIfMultipleCamerasForExternalSourceRDP(IReadOnlyList<CameraRecord> cameras)
        {
            if (cameras.Count > 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Multiple cameras not supported. Only one camera can be connected to the system for an external source RD-P."), nameof(cameras));
            }
        }

        /// <summary>
        /// Set once in the constructor; CurrentCatalog is read at each throw, so messages follow
        /// whichever catalog is current at that moment.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;
    }
}
