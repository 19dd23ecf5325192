/*
 * Device record that is serialized through DataContract, with every property marked DataMember.
 * The constructor copies every value except Id, Pattern and Locked, which keep their default
 * values, and it marks the record active. Id has only a protected setter, so outside code cannot
 * assign it and it reads 0 after construction.
 */
using System;
using System.Runtime.Serialization;

using Infrastructure.DaqService.Interfaces.Models;

namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Device record kept by the DAQ service; a new record is active and not locked.
    /// </summary>
    [DataContract]
    public class Device : IEntityKey<Int32>
    {
        /// <summary>
        /// Pattern and Locked are not parameters. A caller sets them after construction when they
        /// are needed.
        /// </summary>
        public Device(String name, Double version, String vendor, String serial, DateTime date,
            RamSize ramSize, Options options, String description,
            String customerName, String customerAddress, String customerCity, String customerCountry)
        {
            Name = name;
            Version = version;
            Vendor = vendor;
            Serial = serial;
            Date = date;
            RamSize = ramSize;
            Options = options;
            Description = description;
            CustomerName = customerName;
            CustomerAddress = customerAddress;
            CustomerCity = customerCity;
            CustomerCountry = customerCountry;
            // Set explicitly because a Boolean defaults to false, which would leave a new device
            // inactive.
            IsActive = true;
        }

        /// <summary>
        /// The constructor does not set Id, so it stays 0 until the class or a derived type assigns
        /// it.
        /// </summary>
        [DataMember]
        public virtual Int32 Id { get; protected set; }

        [DataMember]
        public virtual String Name { get; set; }

        [DataMember]
        public virtual Double Version { get; set; }

        [DataMember]
        public virtual String Vendor { get; set; }

        [DataMember]
        public virtual String Serial { get; set; }

        [DataMember]
        public virtual DateTime Date { get; set; }

        [DataMember]
        public virtual RamSize RamSize { get; set; }

        [DataMember]
        public virtual Options Options { get; set; }

        [DataMember]
        public virtual String Description { get; set; }

        [DataMember]
        public virtual KeyPattern Pattern { get; set; }

        /// <summary>
        /// The constructor does not set Locked, so a new device starts unlocked (false).
        /// </summary>
        [DataMember]
        public virtual Boolean Locked { get; set; }

        /// <summary>
        /// False once the device is deactivated; searches look at active devices only.
        /// </summary>
        [DataMember]
        public virtual Boolean IsActive { get; set; }

        [DataMember]
        public virtual String CustomerName { get; set; }

        [DataMember]
        public virtual String CustomerAddress { get; set; }

        [DataMember]
        public virtual String CustomerCity { get; set; }

        [DataMember]
        public virtual String CustomerCountry { get; set; }
    }
}
