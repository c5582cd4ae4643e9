/*
 * Drives a modular mainframe over a connection and keeps a cached list of its installed modules.
 * Initialization raises the connection timeout, runs the base initialization, marks the device
 * initialized and then refreshes. A refresh asks the controller delegate for the module count and
 * the modules delegate for that many modules. The timeout is restored on every exit path, and a
 * failed refresh clears the initialized flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular
{
   /// <summary>
   /// Represents a XCS.
   /// </summary>
   [GenerateSyncMethods]
   public class XCS : CybevelDevice, IXCS
   {
      /// <summary>
      /// Null until the first successful refresh, then replaced as a whole on each refresh rather
      /// than edited in place.
      /// </summary>
      private IReadOnlyList<IModule> modules;

      private readonly ModuleControllerDelegate moduleControllerDelegate;
      private readonly GetModulesDelegate getModulesDelegate;
      private readonly DeviceExceptionDelegate deviceExceptionDelegate;
      private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
      
      /// <summary>
      /// Used in pairs: ConfigureInitiailizationTimeout at the start of initialization, and
      /// RestoreTimeout on every way out.
      /// </summary>
      private readonly InitializationTimeoutConfigurer timeoutConfigurer;

      internal XCS(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null) : base(connection, serialNumber, firmwareVersion, catalogProvider)
      {
         moduleControllerDelegate = new ModuleControllerDelegate(this, connection, catalogProvider);
         getModulesDelegate = new GetModulesDelegate(this, connection, catalogProvider);
         deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
         // The exception delegate is created first because this constructor takes it as an
         // argument.
         waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(this, connection, deviceExceptionDelegate, catalogProvider);

         this.timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
      }

      /// <inheritdoc />
      public override string Name => "XCS";

      /// <inheritdoc />
      public EXCSModel Model
      {
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return EXCSModel.XCS100;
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
      public int NumberOfModules
      {
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Counts through Modules, so the uninitialized check runs twice.
            return this.Modules.Count();
         }
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public override async Task InitializeAsync()
      {
         // The raised timeout covers both the base initialization and the refresh below.
         timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
         try
         {
            await base.InitializeAsync();
         }
         catch (Exception)
         {
            // On base failure the timeout is restored here, because the finally block below is
            // never reached on this path.
            timeoutConfigurer.RestoreTimeout();
            throw;
         }
         // Set before refreshing because RefreshAsync starts with the uninitialized check and
         // would otherwise throw.
         IsInitialized = true;

         try
         {
            await RefreshAsync().ConfigureAwait(false);
         }
         catch (Exception)
         {
            // After a failed refresh the device counts as uninitialized, so guarded members keep
            // rejecting use.
            IsInitialized = false;
            throw;
         }
         finally
         {
            // Runs whether the refresh succeeds or fails, so each path through this method
            // restores the timeout exactly once.
            timeoutConfigurer.RestoreTimeout();
         }
      }

      /// <inheritdoc />
      public override void Uninitialize()
      {
         base.Uninitialize();
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public override async Task RefreshAsync()
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         // If either query throws, modules keeps its previous list.
         int numberOfModules = await moduleControllerDelegate.GetNumberOfModulesAsync().ConfigureAwait(false);
         this.modules = await getModulesDelegate.GetModulesAsync(numberOfModules).ConfigureAwait(false);
         // Also marks the device initialized when a refresh is called directly after a successful
         // check.
         IsInitialized = true;
      }

      /// <summary>
      /// Blocking counterpart of InitializeAsync, with the same timeout pairing and the same order
      /// of flag updates.
      /// </summary>
      public override void Initialize()
      {
         timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
         try
         {
            base.Initialize();
         }
         catch (Exception)
         {
            timeoutConfigurer.RestoreTimeout();
            throw;
         }
         IsInitialized = true;

         try
         {
            Refresh();
         }
         catch (Exception)
         {
            IsInitialized = false;
            throw;
         }
         finally
         {
            timeoutConfigurer.RestoreTimeout();
         }
      }

      /// <summary>
      /// Blocking counterpart of RefreshAsync: count first, then that many modules, replacing the
      /// cached list.
      /// </summary>
      public override void Refresh()
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         int numberOfModules = moduleControllerDelegate.GetNumberOfModules();
         this.modules = getModulesDelegate.GetModules(numberOfModules);
         IsInitialized = true;
      }
   }
}
