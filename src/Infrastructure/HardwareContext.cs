using Infrastructure.Base;
using Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure
{
    /// <summary>
    /// What a coordinator hands to its hardware with each capture: the options to use, and where
    /// the capture events and the measures go.
    /// </summary>
    public class HardwareContext
    {
        public OptionBag HardwareOptions { get; set; }
        public string ArenaID { get; set; }
        public IEventAggregator LocalEventAggregator { get; set; }
        public ViewModelCoordinatorBase Coordinator { get; set; }
        public ISessionFileHandle Session { get; set; }
    }
}
