using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Modular.Modules.Switching
{
   /// <summary>
   /// Represents a simulated switch module information.
   /// </summary>
   public class SimulatedSwitchModuleInformation
   {
      /// <summary>
      /// Creates an instance of the simulated switch module.
      /// </summary>
      /// <param name="numberOfCommons">The number of common channels the switch module has.</param>
      /// <param name="numberOfChannels">The number of channels the switch module has.</param>
      /// <param name="fiber">The fiber type the switch module uses.</param>
      public SimulatedSwitchModuleInformation(int numberOfCommons, int numberOfChannels, FiberInformation fiber)
      {
         // ModuleType is Unknown unless the four-argument constructor sets it. The counts and
         // fiber are fixed after construction, but ModuleType stays settable.
         NumberOfCommons = numberOfCommons;
         NumberOfChannels = numberOfChannels;
         Fiber = fiber;
         ModuleType = ESwitchModuleType.Unknown;
      }

      /// <summary>
      /// Creates an instance of the simulated switch module.
      /// </summary>
      /// <param name="moduleType">The type of switch module.</param>
      /// <param name="numberOfCommons">The number of common channels the switch module has.</param>
      /// <param name="numberOfChannels">The number of channels the switch module has.</param>
      /// <param name="fiber">The fiber type the switch module uses.</param>
      public SimulatedSwitchModuleInformation(ESwitchModuleType moduleType, int numberOfCommons, int numberOfChannels, FiberInformation fiber) : this(numberOfCommons, numberOfChannels, fiber)
      {
         // Runs after the three-argument constructor, so it overrides the Unknown default.
         ModuleType = moduleType;
      }

      /// <summary>
      /// Gets or sets the module's type.
      /// </summary>
      public ESwitchModuleType ModuleType { get; set; }

      /// <summary>
      /// Gets the number of common channels in the module.
      /// </summary>
      public int NumberOfCommons { get; private set; }

      /// <summary>
      /// Gets the number of channels in the module.
      /// </summary>
      public int NumberOfChannels { get; private set; }

      /// <summary>
      /// Gets the fiber type in the module.
      /// </summary>
      public FiberInformation Fiber { get; private set; }
   }
}
