/*
 * Reuses the XCS driver unchanged, with all connection, initialization and module handling
 * inherited; only the reported device name differs.
 */
using System;
using Cybevel.Hardware.Connections;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular
{
   /// <summary>
   /// Represents a SLS.
   /// </summary>
   internal class SLS : XCS
   {
      /// <summary>
      /// Forwards every argument to the XCS constructor, reordering firmwareVersion and
      /// catalogProvider to match the base signature.
      /// </summary>
      internal SLS(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null) : base(connection, serialNumber, catalogProvider, firmwareVersion)
      {
         
      }

      /// <inheritdoc />
      public override string Name => "SLS";
   }
}
