/*
 * Holds event search criteria with change-notifying Token, From and To properties. It defaults to
 * a thirty-day window that ends at construction time.
 */
using System;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Interfaces;
using Microsoft.Practices.Prism.ViewModel;

namespace Infrastructure.DaqService.Infrastructure
{
    public class EventSearchParameters : NotificationObject, IEventSearchParameters
    {
        public EventSearchParameters()
        {
            To = DateTime.Now;
            // From is derived from To, so To must be set first; a To of noon today gives a From of
            // noon thirty days earlier.
            From = To - TimeSpan.FromDays(30);
        }

        private string token;
        public virtual string Token
        {
            get { return token; }
            [Notify]
            set { token = value; }
        }

        private DateTime from;
        public virtual DateTime From
        {
            get { return from; }
            [Notify]
            set { from = value; }
        }

        private DateTime to;
        public virtual DateTime To
        {
            get { return to; }
            [Notify]
            set { to = value; }
        }
    }
}
