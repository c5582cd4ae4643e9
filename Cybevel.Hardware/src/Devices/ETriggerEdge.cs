/*
 * Enumerates the two trigger edges, pinning Rising to 0 and Falling to 1.
 */
namespace Cybevel.Hardware.Devices
{
    public enum ETriggerEdge
    {
        Rising =0,
        Falling=1 
    }

}
