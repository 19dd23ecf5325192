/*
 * Event arguments carrying a device serial number string that is set at construction and exposed
 * read-only.
 */
namespace Infrastructure.DaqService.Events
{
    public class PullDeviceBySerialEventArgs
    {
        private readonly string serial;

        public PullDeviceBySerialEventArgs(string serial)
        {
            this.serial = serial;
        }

        public string Serial
        {
            get { return this.serial; }
        }
    }
}
