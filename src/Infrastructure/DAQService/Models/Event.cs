/*
 * Abstract base for stored application events: an Id key plus the time, text and author of the
 * event, all marked for data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

using Infrastructure.DaqService.Interfaces.Models;
 
namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Application event
    /// </summary>
    [DataContract]
    public abstract class Event : IEntityKey<Int32>
    {
        /// <summary>
        /// Only Event and its subclasses can set Id.
        /// </summary>
        [DataMember]
        public virtual Int32 Id { get; protected set; }
 
        [DataMember]
        public virtual DateTime Time { get; set; }
 
        [DataMember]
        public virtual String Description { get; set; }
 
        [DataMember]
        public virtual User Author { get; set; }
    }
}
