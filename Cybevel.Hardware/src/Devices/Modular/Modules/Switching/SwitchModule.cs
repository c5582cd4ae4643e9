/*
 * Drives a physical optical switch module by sending text commands over the parent device's
 * connection. Each change sends a ROUTE command for this module's index, chained with *OPC?, and
 * requires the reply to parse as the integer 1. It then waits through the operation-complete
 * delegate. Each query sends a ROUTE ...? command and range-checks the parsed number against the
 * module's channel or common count. Every member, including the property getters, first rejects
 * use while the parent device is uninitialized. The async methods and the hand-written blocking
 * ones send identical commands and apply identical checks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Switching
{
   /// <summary>
   /// Represents a managed switch module.
   /// </summary>
   [GenerateSyncMethods]
   public class SwitchModule : ISwitchModule
   {
      /// <summary>
      /// Backing fields let the constructor store values through the private setters, skipping the
      /// uninitialized check that the public getters perform.
      /// </summary>
      private int numberOfChannels;
      private int numberOfCommons;
      private int index;
      private FiberInformation fiber;

      /// <summary>
      /// Passed to every exception and query call, and supplies the device name shown in messages.
      /// </summary>
      private readonly IDevice parentDevice;
      private readonly IConnection connection;

      private readonly DeviceExceptionDelegate deviceExceptionDelegate;
      private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;

      /// <summary>
      /// Messages come from CurrentCatalog at the moment each timeout or error text is built, so
      /// they follow whatever catalog is current at call time.
      /// </summary>
      private readonly ICatalogProvider catalogProvider;

      internal SwitchModule(IDevice parentDevice, ESwitchModuleType moduleType, int index, int numberOfCommons, int numberOfChannels, FiberInformation fiber, IConnection connection, ICatalogProvider catalogProvider)
      {
         this.parentDevice = parentDevice;
         this.connection = connection;
         this.catalogProvider = catalogProvider;
         deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
         // The exception delegate must be assigned before this line because it is handed to the
         // operation-complete delegate; reversing the two would pass null.
         waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(parentDevice, connection, deviceExceptionDelegate, catalogProvider);

         // Assigning through the private setters skips the uninitialized checks, so a module can
         // be built before the parent device is initialized.
         Index = index;
         NumberOfCommons = numberOfCommons;
         NumberOfChannels = numberOfChannels;
         Fiber = fiber;
         Type = moduleType;
      }

      /// <inheritdoc />
      public  ESwitchModuleType Type { get; private set; }
      
      /// <inheritdoc />
      public int NumberOfCommons 
      { 
         // Throws while uninitialized. This also covers the upper-bound checks in the common
         // queries, which read this property.
         get
         {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         
            return numberOfCommons;
         }
         private set => numberOfCommons = value;

      }

      /// <inheritdoc />
      public int NumberOfChannels 
      { 
         get
         {
            // Same guard as NumberOfCommons; the channel queries read this for their upper bound.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         
            return numberOfChannels;
         }
         private set => numberOfChannels = value;
      }

      /// <inheritdoc />
      public int Index
      {
         get
         {
            // Index is interpolated into every ROUTE command, so building each command runs this
            // check again.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         
            return index;
         }
         private set => index = value;

      }
      /// <inheritdoc />
      public FiberInformation Fiber
      {
         get
         {
            // Guarded like the other getters, although the commands below never read it.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         
            return fiber;
         }
         private set => fiber = value;
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task ChangeChannelAsync(int channel, CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         // Range validation happens before any I/O, so a bad channel never reaches the device.
         // With Index 2 and channel 5, the text sent is :ROUTE2:CHAN 5;*OPC? followed by
         // Environment.NewLine. The timeout message is built before the send, even when no timeout
         // occurs.
         deviceExceptionDelegate.ThrowExceptionIfModuleChannelOutOfRange(this, channel);

         /* :ROUTE<m>:CHAN <numeric value>
          * 
          * This command switches the optical switch module (=<m>) to the specified channel (=<numeric value>). The available 
          * value for <numeric value> depends on the optical switch module used.
          * Complete command:   :ROUTE<m>:CHAN <numeric value>[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":ROUTE{Index}:CHAN {channel};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing module {1} channel.", parentDevice.Name, Index), cancellationToken).ConfigureAwait(false);

         // Default int parsing allows leading and trailing whitespace, so a 1 followed by a
         // newline still parses; non-numeric replies are reported with the raw text.
         if (!int.TryParse(response, out int result))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, response));
         }

         // A numeric reply other than 1, for example 0, is rejected, and the message shows the
         // parsed value rather than the raw text.
         if (result != 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, result));
         }

         // Reached only when the *OPC? reply was 1; the change is not done until this delegate's
         // wait also finishes or throws.
         await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken).ConfigureAwait(false);
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task ChangeCommonAsync(int common, CancellationToken cancellationToken = default)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         // Validates against the common count before sending; with Index 1 and common 2, the text
         // is :ROUTE1:COMMON 2;*OPC? plus a newline.
         deviceExceptionDelegate.ThrowExceptionIfModuleCommonOutOfRange(this, common);

         /* :ROUTE<m>:COMMON <numeric value>
          * 
          * This command selects a common channel of the optical switch module (=<m>). The available value 
          * for <numeric value> depends on the optical switch module used.
          * Complete command:   :ROUTE<m>:COMMON <numeric value>[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":ROUTE{Index}:COMMON {common};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing module {1} common channel.", parentDevice.Name, Index), cancellationToken).ConfigureAwait(false);

         // Same parsing rule as for channels: non-numeric replies report the raw text.
         if (!int.TryParse(response, out int result))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, response));
         }

         // Only a reply of exactly 1 is accepted.
         if (result != 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, result));
         }

         // Completion wait after a confirmed reply, as in ChangeChannelAsync.
         await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken).ConfigureAwait(false);
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task<int> GetChannelAsync(CancellationToken cancellationToken = default)
      {
         // Query only, so there is no range check on input and no *OPC? or completion wait
         // afterwards.
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         /* :ROUTE<m>:CHAN?
          * 
          * This command queries the channel of the optical switch module (=<m>).
          * Complete command:   :ROUTE<m>:CHAN?[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":ROUTE{Index}:CHAN?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} channel.", parentDevice.Name, Index), cancellationToken).ConfigureAwait(false);

         // A reply that is not an integer is reported with its raw text.
         if (!int.TryParse(response, out int channel))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Response is not a valid number. Received: {2}.", parentDevice.Name, Index, response));
         }

         // The lower bound for channels is 0, unlike commons where it is 1. With NumberOfChannels
         // 8, replies 0 through 8 are returned and 9 is rejected.
         if (channel < 0)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Channel cannot be less than 0. Received: {2}.", parentDevice.Name, Index, channel));
         }

         // The upper bound is inclusive, and reading NumberOfChannels repeats the uninitialized
         // check.
         if (channel > this.NumberOfChannels)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Channel cannot be greater than the number of channels in the module. Module channels: {2}. Received: {3}.", parentDevice.Name, Index, this.NumberOfChannels, channel));
         }

         return channel;
      }

      /// <inheritdoc />
      [GenerateSyncMethod]
      public async Task<int> GetCommonAsync(CancellationToken cancellationToken = default)
      {
         // Mirrors GetChannelAsync but sends :ROUTE<index>:COMMON? and checks against the common
         // count.
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         /* :ROUTE<m>:COMMON?
          * 
          * This command queries the common channel of the optical switch module (=<m>).
          * Complete command:   :ROUTE<m>:COMMON?[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, $":ROUTE{Index}:COMMON?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} common channel.", parentDevice.Name, Index), cancellationToken).ConfigureAwait(false);

         if (!int.TryParse(response, out int common))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Response is not a valid number. Received: {2}.", parentDevice.Name, Index, response));
         }

         // Commons must be at least 1. With NumberOfCommons 2, replies 1 and 2 pass, while 0 and 3
         // throw.
         if (common < 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Common channel cannot be less than 1. Received: {2}.", parentDevice.Name, Index, common));
         }

         // Inclusive upper bound against NumberOfCommons.
         if (common > this.NumberOfCommons)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Common channel cannot be greater than the number of common channels in the module. Module commons: {2}. Received: {3}.", parentDevice.Name, Index, this.NumberOfCommons, common));
         }

         return common;
      }

      /// <inheritdoc />
      public void ChangeChannel(int channel)
      {
         // Blocking twin of ChangeChannelAsync: same command text, same checks, no cancellation
         // token.
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         deviceExceptionDelegate.ThrowExceptionIfModuleChannelOutOfRange(this, channel);

         /* :ROUTE<m>:CHAN <numeric value>
          * 
          * This command switches the optical switch module (=<m>) to the specified channel (=<numeric value>). The available 
          * value for <numeric value> depends on the optical switch module used.
          * Complete command:   :ROUTE<m>:CHAN <numeric value>[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, $":ROUTE{Index}:CHAN {channel};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing module {1} channel.", parentDevice.Name, Index));

         // Same whitespace-tolerant parse as the async path.
         if (!int.TryParse(response, out int result))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, response));
         }

         // Anything but 1 is rejected.
         if (result != 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, result));
         }
         
         // Blocking completion wait through the same delegate.
         waitForOperationCompleteDelegate.WaitForOperationComplete();
      }
      
      /// <inheritdoc />
      public void ChangeCommon(int common)
      {
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();
         // Blocking twin of ChangeCommonAsync with the same pre-send range check.
         deviceExceptionDelegate.ThrowExceptionIfModuleCommonOutOfRange(this, common);

         /* :ROUTE<m>:COMMON <numeric value>
          * 
          * This command selects a common channel of the optical switch module (=<m>). The available value 
          * for <numeric value> depends on the optical switch module used.
          * Complete command:   :ROUTE<m>:COMMON <numeric value>[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, $":ROUTE{Index}:COMMON {common};*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing module {1} common channel.", parentDevice.Name, Index));

         if (!int.TryParse(response, out int result))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, response));
         }

         // Only a reply of exactly 1 is accepted.
         if (result != 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", parentDevice.Name, Index, result));
         }

         // Blocking completion wait after a confirmed reply.
         waitForOperationCompleteDelegate.WaitForOperationComplete();
      }


      /// <inheritdoc />
      public int GetChannel()
      {
         // Blocking twin of GetChannelAsync; it accepts the same range of 0 through
         // NumberOfChannels.
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         /* :ROUTE<m>:CHAN?
          * 
          * This command queries the channel of the optical switch module (=<m>).
          * Complete command:   :ROUTE<m>:CHAN?[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, $":ROUTE{Index}:CHAN?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} channel.", parentDevice.Name, Index));

         if (!int.TryParse(response, out int channel))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Response is not a valid number. Received: {2}.", parentDevice.Name, Index, response));
         }

         // As in the async query, 0 is a valid channel reply.
         if (channel < 0)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Channel cannot be less than 0. Received: {2}.", parentDevice.Name, Index, channel));
         }

         if (channel > this.NumberOfChannels)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} channel query. Channel cannot be greater than the number of channels in the module. Module channels: {2}. Received: {3}.", parentDevice.Name, Index, this.NumberOfChannels, channel));
         }

         return channel;
      }
      
      /// <inheritdoc />
      public int GetCommon()
      {
         // Blocking twin of GetCommonAsync; it accepts 1 through NumberOfCommons.
         deviceExceptionDelegate.ThrowExceptionIfUninitialized();

         /* :ROUTE<m>:COMMON?
          * 
          * This command queries the common channel of the optical switch module (=<m>).
          * Complete command:   :ROUTE<m>:COMMON?[<NL>]
          * 
          * Supposed response:  1 [<ETX>]  */

         string response = connection.QueryOrThrowDeviceTimeoutException(parentDevice, $":ROUTE{Index}:COMMON?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} common channel.", parentDevice.Name, Index));

         if (!int.TryParse(response, out int common))
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Response is not a valid number. Received: {2}.", parentDevice.Name, Index, response));
         }

         // Zero and negative replies are rejected for commons.
         if (common < 1)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Common channel cannot be less than 1. Received: {2}.", parentDevice.Name, Index, common));
         }

         // Inclusive upper bound, read through the guarded property.
         if (common > this.NumberOfCommons)
         {
            throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to module {1} common channel query. Common channel cannot be greater than the number of common channels in the module. Module commons: {2}. Received: {3}.", parentDevice.Name, Index, this.NumberOfCommons, common));
         }

         return common;
      }
   }
}
