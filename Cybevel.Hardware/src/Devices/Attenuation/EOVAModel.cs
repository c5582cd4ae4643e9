/*
 * Model value that an IOVA device reports through its Model property.
 */
namespace Cybevel.Hardware.Devices.Attenuation;

public enum EOVAModel
{
    OVA100 = 0,
    OVB100 = 1,
}
