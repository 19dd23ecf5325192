using System;
using System.IO;

using Infrastructure;
using Infrastructure.Resources;

namespace DAQ
{
    /// <summary>
    /// An upgrade file (.upg) for one device: the new device name, mode and RAM size it carries
    /// for the given serial. The file unlocks device options and its layout is not known to this
    /// program, so no file can be verified: IsValid stays false and Message tells why.
    /// </summary>
    public class UpgradeDevice
    {
        /// <summary>
        /// Told for a file of the right size whose content cannot be checked against the serial.
        /// </summary>
        private const string NotVerifiableFormat = "The upgrade file cannot be verified for device #{0}: its format is not known to this program.";

        public UpgradeDevice(string serial, string file)
        {
            IsValid = false;
            DeviceName = "";
            Mode = 0;
            RamSize = 0;

            if (!File.Exists(file))
            {
                Message = Strings.UpgradeMessageNoFileFound;
                return;
            }

            // An upgrade buffer is UpgradeBufferLength bytes long; anything else is not one.
            if (new FileInfo(file).Length != Constants.UpgradeBufferLength)
            {
                Message = Strings.UpgradeMessageWrongFileFormat;
                return;
            }

            Message = string.Format(NotVerifiableFormat, serial);
        }

        /// <summary>
        /// True only for a file verified for the serial; no file is.
        /// </summary>
        public bool IsValid { get; private set; }

        public string DeviceName { get; private set; }

        public byte Mode { get; private set; }

        public byte RamSize { get; private set; }

        /// <summary>
        /// Why the file was refused.
        /// </summary>
        public string Message { get; private set; }
    }
}
