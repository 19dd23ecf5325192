namespace Infrastructure.DaqService.Interfaces.Repositories
{
    /// <summary>
    /// Unlike the events repository, Count here takes no filter.
    /// </summary>
    public interface IDeviceRepository : IRepository<DaqService.Models.Device>
    {
        // provides number of devices in repository
        int Count();
    }
}
