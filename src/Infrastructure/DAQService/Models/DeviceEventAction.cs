/*
 * Byte-backed codes for a device being added, edited or deactivated.
 */
namespace Infrastructure.DaqService.Models
{
    public enum DeviceEventAction : byte
    {
        DeviceAdded = 0x00,
        DeviceEdited = 0x01,
        DeviceDeactivated = 0x02
    }
}
