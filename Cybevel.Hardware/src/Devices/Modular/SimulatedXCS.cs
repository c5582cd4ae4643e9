/*
 * Simulates a modular mainframe whose module list lives in memory. One constructor builds modules
 * from descriptions through SimulatedModuleFactory, numbering them from 0 in enumeration order.
 * The other starts empty and relies on AddModules. The public members check initialization before
 * exposing the list, the count or the fixed model.
 */
using System;
using System.Collections.Generic;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular
{
   /// <summary>
   /// Represents a Simulated XCS.
   /// </summary>
   public class SimulatedXCS : SimulatedCybevelDevice, IXCS
   {
      /// <summary>
      /// AddModules appends to this list, and the Modules getter returns this same instance, so
      /// later additions show through references obtained earlier.
      /// </summary>
      internal List<IModule> modules;
      private readonly DeviceExceptionDelegate deviceExceptionDelegate;

      internal SimulatedXCS(string serialNumber, ICatalogProvider catalogProvider, IEnumerable<IModuleInformation> moduleInformation, Version? firmwareVersion = null) : base(serialNumber, catalogProvider, firmwareVersion)
      {
         deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);

         SimulatedModuleFactory simulatedModuleFactory = new SimulatedModuleFactory();

         this.modules = new List<IModule>();

         // Zero-based and incremented per description, so three descriptions become modules 0, 1
         // and 2.
         int index = 0;

         foreach (IModuleInformation module in moduleInformation)
         {
            this.modules.Add(simulatedModuleFactory.CreateModule(this, index++, module));
         }
      }

      internal SimulatedXCS(string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null) : base(serialNumber, catalogProvider, firmwareVersion)
      {
         deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
         // Starts empty; modules arrive only through AddModules.
         this.modules = new List<IModule>();
      }

      /// <inheritdoc />
      public int NumberOfModules
      {
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            
            // Counts through Modules, so the uninitialized check runs a second time.
            return this.Modules.Count;
         }
      }

      /// <inheritdoc />
      public IReadOnlyList<IModule> Modules
      {
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return modules;
         }
      }

      /// <inheritdoc />
      public override string Name => "XCS";

      /// <inheritdoc />
      public EXCSModel Model
      {
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Constant model regardless of modules or serial number.
            return EXCSModel.XCS100;
         }
      }

      /// <summary>
      /// Test method to add modules to the simulated mainframe.
      /// </summary>
      /// <param name="modules">Modules to add.</param>
      public void AddModules(IEnumerable<IModule> modules)
      {
         // Appends as given, with no uninitialized check and no renumbering; each added module
         // keeps whatever Index it already carries.
         this.modules.AddRange(modules);
      }
   }
}
