using System;

using Infrastructure.DaqService.Interfaces.Models;
 
namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Application event
    /// </summary>
    public abstract class Event : IEntityKey<Int32>
    {
        /// <summary>
        /// The setter is protected so only the entity or its persistence layer assigns the key.
        /// </summary>
        public virtual Int32 Id { get; protected set; }
 
        public virtual DateTime Time { get; set; }
 
        public virtual String Description { get; set; }
 
        public virtual User Author { get; set; }
    }
}
