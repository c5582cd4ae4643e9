/*
 * Immutable pairing of a fiber type and a core size that rejects inconsistent combinations when it
 * is constructed.
 */
using System;

using Cybevel.Hardware.Converters;

namespace Cybevel.Hardware.Devices.General
{
    public class FiberInformation
    {
        public FiberInformation(EFiberType fiberType, ECoreSize coreSize)
        {
            // Single mode allows only Core_9um or Unknown, multimode allows any core size except
            // Core_9um, and an Unknown fiber type allows only an Unknown core size. A violation
            // throws ArgumentException, and no instance is created.
            if (fiberType == EFiberType.SingleMode && coreSize != ECoreSize.Core_9um && coreSize != ECoreSize.Unknown) {
                throw new ArgumentException("Single mode fiber must have a 9µm or unknown core size.");
            }

            if (fiberType == EFiberType.Multimode && coreSize == ECoreSize.Core_9um) {
                throw new ArgumentException("Multimode fiber cannot have a 9µm core size.");
            }

            if (fiberType == EFiberType.Unknown && coreSize != ECoreSize.Unknown) {
                throw new ArgumentException("Cannot have a known core size but unknown fiber type.");
            }

            FiberType = fiberType;
            CoreSize = coreSize;
        }

        public EFiberType FiberType { get; private set; }
        public ECoreSize CoreSize { get; private set; }
    }
}
