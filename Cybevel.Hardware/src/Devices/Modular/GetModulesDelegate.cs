/*
 * Builds the module list of a modular device by sending one info query per module slot over its
 * connection and passing each reply to a ModuleFactory. The asynchronous and blocking methods run
 * the same loop. Slots are queried in order from 0, one at a time, so position i in the returned
 * list holds the module for slot i.
 */
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.Modular.Modules;

namespace Cybevel.Hardware.Devices.Modular
{
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using Connections;
	using global::Hardware.Generators.Attributes;

	[GenerateSyncMethods]
	internal class GetModulesDelegate
	{
		private readonly IModuleController parentDevice;
		private readonly IConnection connection;
		private readonly ICatalogProvider catalogProvider;
		private readonly ModuleFactory moduleFactory;

		public GetModulesDelegate(IModuleController parentDevice, IConnection connection, ICatalogProvider catalogProvider)
		{
			this.parentDevice = parentDevice;
			this.connection = connection;
			this.catalogProvider = catalogProvider;
			// The factory gets the same catalog provider as the timeout messages, so both read
			// from one current catalog.
			this.moduleFactory = new ModuleFactory(catalogProvider);
		}

		[GenerateSyncMethod]
		public async Task<IReadOnlyList<IModule>> GetModulesAsync(int numberOfModules, CancellationToken cancellationToken = default)
		{
			List<IModule> modules = new List<IModule>();
			// With numberOfModules of zero or less the loop never runs and an empty list comes
			// back. For 3 the commands are :MOD0:INFO?, :MOD1:INFO? and :MOD2:INFO?, each ending
			// in Environment.NewLine.
			for (int i = 0; i < numberOfModules; i++)
			{
				// Each query is awaited before the next is sent. If one throws, the exception
				// leaves the method and no partial list is returned.
				string response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this.parentDevice, $":MOD{i}:INFO?{System.Environment.NewLine}", this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", this.parentDevice.Name, i));
				modules.Add(this.moduleFactory.CreateModule(this.parentDevice, i, response, this.connection));
			}

			return modules;
		}

		/// <summary>
		/// Repeats GetModulesAsync step for step with blocking calls, so any change to the command
		/// or message text belongs in both.
		/// </summary>
		public IReadOnlyList<IModule> GetModules(int numberOfModules)
		{
			List<IModule> modules = new List<IModule>();
			for (int i = 0; i < numberOfModules; i++)
			{
				string response = this.connection.QueryOrThrowDeviceTimeoutException(this.parentDevice, $":MOD{i}:INFO?{System.Environment.NewLine}", this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", this.parentDevice.Name, i));
				modules.Add(this.moduleFactory.CreateModule(this.parentDevice, i, response, this.connection));
			}

			return modules;
		}
	}
}
