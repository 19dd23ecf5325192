/*
 * Byte-backed codes for a user being added, edited or deactivated, numbered like
 * DeviceEventAction.
 */
namespace Infrastructure.DaqService.Models
{
    public enum UserEventAction : byte
    {
        UserAdded = 0x00,
        UserEdited = 0x01,
        UserDeactivated = 0x02,
    }
}
