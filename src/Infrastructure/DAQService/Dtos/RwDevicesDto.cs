namespace Infrastructure.DaqService.Dtos
{
    /// <summary>
    /// A device as read (ReadDto) and as edited (WriteDto).
    /// </summary>
    public class RwDevicesDto
    {
        public DeviceDto ReadDto { get; set; }

        public DeviceDto WriteDto { get; set; }
    }
}
