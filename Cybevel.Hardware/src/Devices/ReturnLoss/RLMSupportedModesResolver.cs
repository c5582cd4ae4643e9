using System;
using System.Collections.Generic;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.ReturnLoss
{
    /// <summary>
    /// Resolves supported ERLMode and ELengthMode values based on the active fiber type.
    /// </summary>
    internal class RLMSupportedModesResolver
    {
        /// <summary>
        /// Gets the ERLMode values that are valid for the given fiber type.
        /// MaximumResolution is only offered for single mode with firmware 2.8.5 or later.
        /// Multimode supports Standard only on the RLM110.
        /// </summary>
        public IReadOnlyList<ERLMode> DetermineSupportedRLModes(
            ERLMModel model,
            EFiberType fiberType,
            Version firmwareVersion)
        {
            List<ERLMode> supportedModes;
            // Unknown fiber type is treated the same as single mode, so it gets the single-mode
            // list.
            if (fiberType == EFiberType.Unknown ||
                fiberType == EFiberType.SingleMode)
            {
                supportedModes = new List<ERLMode>
                {
                    ERLMode.Fast,
                    ERLMode.Standard,
                };
                if (firmwareVersion >= new Version(2, 8, 5))
                {
                    supportedModes.Add(ERLMode.MaximumResolution);
                }
            }
            else
            {
                // Any fiber type other than Unknown or SingleMode falls here, so new enum values
                // get the multimode lists.
                supportedModes = new List<ERLMode>
                {
                    ERLMode.Fast,
                };
                if (model == ERLMModel.RLM110)
                {
                    supportedModes.Add(ERLMode.Standard);
                }
            }

            // A new list is built on every call, so callers never share or alter one another's
            // results.
            return supportedModes;
        }

        /// <summary>
        /// Gets the ELengthMode values that are valid for the given fiber type.
        /// Multimode supports LessThan500m, and additionally LessThan100m on the RLM110.
        /// </summary>
        public IReadOnlyList<ELengthMode> DetermineSupportedLengthModes(ERLMModel model, EFiberType fiberType)
        {
            List<ELengthMode> supportedModes;
            if (fiberType == EFiberType.Unknown ||
                fiberType == EFiberType.SingleMode)
            {
                supportedModes = new List<ELengthMode>
                {
                    ELengthMode.LessThan100m,
                    ELengthMode.LessThan1500m,
                    ELengthMode.LessThan4km,
                };
            }
            else
            {
                supportedModes = new List<ELengthMode>
                {
                    ELengthMode.LessThan500m,
                };
                if (model == ERLMModel.RLM110)
                {
                    // Inserted at the front to keep the list ordered from shortest to longest
                    // range: LessThan100m, LessThan500m.
                    supportedModes.Insert(0, ELengthMode.LessThan100m);
                }
            }

            return supportedModes;
        }
    }
}
