/*
 * Holds the device values edited on the device form and validates them through IDataErrorInfo. WPF
 * bindings ask the indexer for a message per property, and IsValid runs the same indexer over a
 * fixed list of names. Only the seven string fields are checked, each through NotNullOrWhitespace.
 * Version, Date, RamSize, Options, Description, Pattern and Locked are never validated.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Infrastructure.DaqService.Extensions;
using Infrastructure.DaqService.Models;
using Infrastructure.Resources;

namespace Infrastructure.DaqService.Dtos
{
    /// <summary>
    /// Device values of the device form. The indexer gives the validation message of a field, or
    /// null when the field is valid.
    /// </summary>
    public class DeviceDto : IDataErrorInfo
    {
        /// <summary>
        /// These names must match the indexer's case labels. A name with no case returns null and
        /// counts as valid. A case missing from this list shows on the form but does not block
        /// IsValid.
        /// </summary>
        private static readonly string[] validatedFields =
            { "Name", "Vendor", "Serial", "CustomerName", "CustomerAddress", "CustomerCity", "CustomerCountry" };

        public string Name { get; set; }

        public double Version { get; set; }

        public string Vendor { get; set; }

        public string Serial { get; set; }

        public DateTime Date { get; set; }

        public RamSize RamSize { get; set; }

        public Options Options { get; set; }

        public string Description { get; set; }

        public KeyPattern Pattern { get; set; }

        public bool Locked { get; set; }

        public string CustomerName { get; set; }

        public string CustomerAddress { get; set; }

        public string CustomerCity { get; set; }

        public string CustomerCountry { get; set; }

        /// <summary>
        /// A failing field gives its Strings message. Unchecked properties such as Version, and
        /// unknown names, fall through to null, which means valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "Name":
                        return Name.NotNullOrWhitespace() ? null : Strings.DAQServiceDeviceNameMissingMsg;
                    case "Vendor":
                        return Vendor.NotNullOrWhitespace() ? null : Strings.DAQServiceDeviceVendorMissingMsg;
                    case "Serial":
                        return Serial.NotNullOrWhitespace() ? null : Strings.DAQServiceDeviceSerialMissingMsg;
                    case "CustomerName":
                        return CustomerName.NotNullOrWhitespace() ? null : Strings.DAQServiceCustomerNameMissingMsg;
                    case "CustomerAddress":
                        return CustomerAddress.NotNullOrWhitespace() ? null : Strings.DAQServiceCustomerAddressMissingMsg;
                    case "CustomerCity":
                        return CustomerCity.NotNullOrWhitespace() ? null : Strings.DAQServiceCustomerCityMissingMsg;
                    case "CustomerCountry":
                        return CustomerCountry.NotNullOrWhitespace() ? null : Strings.DAQServiceCustomerCountryMissingMsg;
                }
                return null;
            }
        }

        /// <summary>
        /// Always null, so there is no whole-object error and the form relies on the per-field
        /// messages alone.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// True when no field has a validation message.
        /// </summary>
        public bool IsValid()
        {
            // All stops at the first field that has a message. For example, with Name set and
            // Vendor null, the Vendor case returns its message and IsValid is false.
            return validatedFields.All(f => this[f] == null);
        }
    }
}
