/*
 * Extends the generic event repository with a lookup by device id, a filtered count and a paged
 * filter, where the count and the filter take the same predicate form.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.Interfaces.Repositories
{
    public interface IEventsRepository : IRepository<Event>
    {
        IEnumerable<Event> GetEventsForDevice(int id);

        uint Count(Expression<Func<Event, bool>> exp);

        IEnumerable<Event> FilterByPaginate(uint startIndex, uint numOfRecords, Expression<Func<Event, bool>> exp);
    }
}
