using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.ProxyRepositories
{
    /// <summary>
    /// Accesses Device records through the proxy repository under the "Device" prefix.
    /// </summary>
    [ProxyPrefix("Device")]
    public class DeviceRepository : ProxyRepository<Device>, IDeviceRepository
    {
        public int Count()
        {
            return (int)Call("Count");
        }
    }
}
