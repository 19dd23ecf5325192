/*
 * Exposes the event list and its search parameters to a view, and both members are tagged with
 * AccessCheck at Admin level.
 */
using System.Collections.Generic;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    public interface IEventsViewModel
    {
        [AccessCheck(AccessLevel.Admin)]
        IEnumerable<Event> Events { get; }

        [AccessCheck(AccessLevel.Admin)]
        IEventSearchParameters SearchParameters { get; }
    }
}
