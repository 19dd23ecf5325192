namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    /// <summary>
    /// A single string holds every module's state, one line per module.
    /// </summary>
    public interface IStatusViewModel
    {
        /// <summary>
        /// Status is a property which keeps modules states
        /// One string per module/service:
        /// Number of strings = number of services/modules
        /// </summary>
        string Status { get; }
    }
}
