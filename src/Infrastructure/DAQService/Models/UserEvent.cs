using System.Runtime.Serialization;

namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Event logged when an administrator adds, edits or deactivates a user.
    /// </summary>
    [DataContract]
    public class UserEvent : Event
    {
        [DataMember]
        public virtual User User { get; set; }

        [DataMember]
        public virtual UserEventAction Action { get; set; }
    }
}
