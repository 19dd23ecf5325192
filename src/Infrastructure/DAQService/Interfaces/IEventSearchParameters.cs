/*
 * Holds a token string and a From to To time range for searching events.
 */
using System;

namespace Infrastructure.DaqService.Interfaces
{
    public interface IEventSearchParameters
    {
        string Token { get; set; }

        DateTime From { get; set; }

        DateTime To { get; set; }
    }
}
