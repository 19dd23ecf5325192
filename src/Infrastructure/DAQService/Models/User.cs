using System;
using System.Runtime.Serialization;

using Infrastructure.DaqService.Interfaces.Models;

namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Operator account of the DAQ service.
    /// </summary>
    [DataContract]
    public class User : IEntityKey<Int32>
    {
        /// <summary>
        /// The setter is protected so only the entity or its persistence layer assigns the key.
        /// </summary>
        [DataMember]
        public virtual Int32 Id { get; protected set; }

        [DataMember]
        public virtual String Login { get; set; }

        [DataMember]
        public virtual AccessLevel AccessLevel { get; set; }

        /// <summary>
        /// False for a deactivated account, which the access checks refuse.
        /// </summary>
        [DataMember]
        public virtual Boolean IsActive { get; set; }
    }
}
