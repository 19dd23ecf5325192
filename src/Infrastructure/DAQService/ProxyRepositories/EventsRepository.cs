/*
 * Reads Event records from the DAQ service: each method hands its operation name to
 * ProxyRepository.Call, which prefixes "Event" and calls that IWcfService method with the session
 * token first. Predicates travel as expression nodes, and service exceptions surface unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Models;
using Serialize.Linq.Extensions;

namespace Infrastructure.DaqService.ProxyRepositories
{
    /// <summary>
    /// Accesses Event records through the proxy repository under the "Event" prefix.
    /// </summary>
    [ProxyPrefix("Event")]
    public class EventsRepository : ProxyRepository<Event>, IEventsRepository
    {
        public IEnumerable<Event> GetEventsForDevice(int id)
        {
            return (IEnumerable<Event>)Call("GetEventsForDevice", id);
        }

        public uint Count(Expression<Func<Event, bool>> exp)
        {
            // The service's boxed result is unboxed straight to uint.
            return (uint)Call("Count", exp.ToExpressionNode());
        }

        public IEnumerable<Event> FilterByPaginate(uint startIndex, uint numOfRecords, Expression<Func<Event, bool>> exp)
        {
            // Arguments follow the token in this order: start index, record count, filter node.
            return (IEnumerable<Event>)Call("FilterByPaginate", startIndex, numOfRecords, exp.ToExpressionNode());
        }
    }
}
