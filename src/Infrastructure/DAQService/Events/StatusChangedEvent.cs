using Microsoft.Practices.Prism.Events;

namespace Infrastructure.DaqService.Events
{
    /// <summary>
    /// Carries the status line text published by the DAQ service commands.
    /// </summary>
    public class StatusChangedEvent : CompositePresentationEvent<string>
    {
    }
}
