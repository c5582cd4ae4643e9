/*
 * Reuses the simulated XCS unchanged, including its module construction from descriptions; it
 * overrides only the reported device name.
 */
using System;
using System.Collections.Generic;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular
{
   /// <summary>
   /// Represents a Simulated SLS.
   /// </summary>
   public class SimulatedSLS : SimulatedXCS
   {
      internal SimulatedSLS(string serialNumber, ICatalogProvider catalogProvider, IEnumerable<IModuleInformation> modules, Version? firmwareVersion = null) : base(serialNumber, catalogProvider, modules, firmwareVersion)
      {

      }

      /// <inheritdoc />
      public override string Name => "SLS";
   }
}
