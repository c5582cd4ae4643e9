/*
 * Lists the two fiber kinds a return-loss meter can be built for.
 */
namespace Cybevel.Hardware.Devices.ReturnLoss.Trace
{
    public enum ERLMType
    {
        SingleMode,
        Multimode,
    }
}
