/*
 * Simulates an optical switch module in memory, with no device I/O. The current channel and common
 * are held in two fields that both start at 1. Every operation first asks the exception delegate
 * to reject calls while the parent device is uninitialized. Change operations then range-check the
 * requested value, wait 50 ms and store it. Queries wait the same 50 ms and return the stored
 * value. The async and blocking variants share the same fields and follow the same steps,
 * differing only in how they wait.
 */
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Switching
{
   /// <summary>
   /// Represents a simulated managed switch module.
   /// </summary>
   [GenerateSyncMethods]
   public class SimulatedSwitchModule : ISwitchModule
   {
      /// <summary>
      /// Written only after the range check and the delay have both passed, so a rejected or
      /// cancelled change leaves the old value in place.
      /// </summary>
      private int currentChannel;
      private int currentCommon;

      /// <summary>
      /// Created once per module from the parent device and catalog provider; every public
      /// operation calls it before touching state.
      /// </summary>
      private readonly DeviceExceptionDelegate deviceExceptionDelegate;

      /// <summary>
      /// This overload leaves Type at its default enum value; the other constructor chains here and
      /// then sets it.
      /// </summary>
      internal SimulatedSwitchModule(IDevice parentDevice, int index, int numberOfCommons, int numberOfChannels, FiberInformation fiber, ICatalogProvider catalogProvider)
      {
         deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

         Index = index;
         NumberOfCommons = numberOfCommons;
         NumberOfChannels = numberOfChannels;
         Fiber = fiber;
         // Both positions start at 1, so a query before any change returns 1.
         currentChannel = 1;
         currentCommon = 1;
      }

      internal SimulatedSwitchModule(IDevice parentDevice, ESwitchModuleType moduleType, int index, int numberOfCommons, int numberOfChannels, FiberInformation fiber, ICatalogProvider catalogProvider) 
         : 
         this(parentDevice, index, numberOfCommons, numberOfChannels, fiber, catalogProvider)
      {
         Type = moduleType;
      }

      /// <inheritdoc />
      public  ESwitchModuleType Type { get; private set; }
      
      /// <inheritdoc />
      public int NumberOfCommons { get; private set; }

      /// <inheritdoc />
      public int NumberOfChannels { get; private set; }

      /// <inheritdoc />
      public int Index { get; private set; }

      /// <inheritdoc />
      public FiberInformation Fiber { get; private set; }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task ChangeChannelAsync(int channel, CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         // Validation runs before the delay, so an out-of-range channel fails at once without
         // waiting.
         deviceExceptionDelegate.ThrowExceptionIfModuleChannelOutOfRange(this, channel);

         // If the token is cancelled during the delay, Task.Delay throws and the assignment below
         // never runs.
         await Task.Delay(50, cancellationToken).ConfigureAwait(false);
         currentChannel = channel;
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task ChangeCommonAsync(int common, CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         // Same order as for channels: check, delay, then store.
         deviceExceptionDelegate.ThrowExceptionIfModuleCommonOutOfRange(this, common);

         await Task.Delay(50, cancellationToken).ConfigureAwait(false);
         currentCommon = common;
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task<int> GetChannelAsync(CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         // Reads cost the same 50 ms as writes.
         await Task.Delay(50, cancellationToken).ConfigureAwait(false);
         
         return currentChannel;
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task<int> GetCommonAsync(CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         await Task.Delay(50, cancellationToken).ConfigureAwait(false);
         
         return currentCommon;
      }

      /// <inheritdoc />
      public void ChangeChannel(int channel)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         deviceExceptionDelegate.ThrowExceptionIfModuleChannelOutOfRange(this, channel);

         // Blocking wait with no cancellation, so a valid change always takes at least 50 ms.
         System.Threading.Thread.Sleep(50);
         currentChannel = channel;
      }

      /// <inheritdoc />
      public void ChangeCommon(int common)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         deviceExceptionDelegate.ThrowExceptionIfModuleCommonOutOfRange(this, common);

         System.Threading.Thread.Sleep(50);
         currentCommon = common;
      }

      /// <inheritdoc />
      public int GetChannel()
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         // Same 50 ms blocking wait as the async getter.
         System.Threading.Thread.Sleep(50);
         
         return currentChannel;
      }

      /// <inheritdoc />
      public int GetCommon()
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         System.Threading.Thread.Sleep(50);
         
         return currentCommon;
      }
   }
}
