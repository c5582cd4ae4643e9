using Cybevel.Core.Localization;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Describes an object that throws camera exceptions.
    /// </summary>
    internal class CameraExceptionDelegate
    {
        #region Instance fields
        /// <summary>
        /// The catalog provider to use.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;
        #endregion

        /// <summary>
        /// Constructs an object with a catalog provider.
        /// </summary>
        /// <param name="catalogProvider">The catalog provider to use.</param>
        public CameraExceptionDelegate(ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
        }

        /// <summary>
        /// Throws an exception if a specified list of cameras is empty.
        /// </summary>
        /// <param name="cameras">The list of cameras.</param>
        /// <exception cref="CameraNotFoundException">Thrown when the specified list contains no cameras.</exception>
        public void ThrowExceptionIfCameraNotFound(IReadOnlyList<CameraRecord> cameras)
        {
            // check no cameras
            if (cameras.Count < 1)
            {
                // Fewer than one camera means none was detected, so this reports a hardware lookup
                // failure rather than a bad argument.
                throw new CameraNotFoundException(catalogProvider.CurrentCatalog.GetString("Could not find an RD-P/RD-SP camera on the system."));
            }
        }

        /// <summary>
        /// Throws an exception if a specified list of cameras is empty.
        /// </summary>
        /// <param name="cameras">The list of cameras.</param>
        /// <exception cref="ArgumentException">Thrown when the specified list contains no cameras.</exception>
        public void ThrowArgumentExceptionIfCameraListIsEmpty(IReadOnlyList<CameraRecord> cameras)
        {
            // check no cameras
            if (cameras.Count < 1)
            {
                // Same empty-list condition as above, but raised as an argument error for lists
                // supplied by the caller.
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("The list of cameras is empty. The list must contain at least one camera."), nameof(cameras));
            }
        }
    }
}
