/*
 * Minimal IModule that only carries the position index it was constructed with.
 */
namespace Cybevel.Hardware.Devices.Modular.Modules
{
   internal class ModuleDelegate : IModule
   {
      public ModuleDelegate(int index)
      {
         Index = index;
      }

      /// <inheritdoc />
      public int Index { get; private set; }
   }
}
