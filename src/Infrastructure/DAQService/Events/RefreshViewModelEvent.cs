using Microsoft.Practices.Prism.Events;

namespace Infrastructure.DaqService.Events
{
    /// <summary>
    /// Asks the view models of type T to refresh; a null payload stands for all of them.
    /// </summary>
    public class RefreshViewModelEvent<T> : CompositePresentationEvent<T>
    {
    }
}
