namespace Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using Infrastructure.Base;
    using Infrastructure.Interfaces;
    using Infrastructure.Resources;
    using CyUSB;

    /// <summary>
    /// A container of ApList device attributes:
    /// 1) use this class from within project;
    /// or, ---
    /// 2) use this class from external projects, like "Recovery Tool" for example.
    /// </summary>
    public class DeviceInfo
    {
        // strings length
        private const Int32 MaxNameLen = 20;
        private const Int32 MaxVendorLen = 20;
        private const Int32 MaxSerialLen = 20;
        private const Int32 MaxVersionLen = 20;
        private const Int32 MaxDateLen = 20;
        private const Int32 MaxCustomerCompanyLen = 30;
        private const Int32 MaxCustomerAddressLen = 60;
        private const Int32 MaxCustomerCityLen = 30;
        private const Int32 MaxCustomerCountryLen = 30;
        public const Int32 MaxExtraInfoLen = 1600;

        // EEPROM addresses
        private const UInt16 EepromInfoStartAddress = 0x5000; // starting with 0x5000 main application overrides this area
        private const UInt16 EepromInfoEndAddress = 0x5800;
        private const UInt16 EepromInfoLength = (EepromInfoEndAddress - EepromInfoStartAddress); // 2K, the size of the info area in the EEPROM
        private const UInt16 EepromInfoConfigLength = 16;                                         // first 16 bytes are device config, e.g. RAM size
        private const UInt16 EepromHeaderLength = 8;                                              // first 8 byte are header for file and the area

        private const string DefaultManufacturer = "JALRELIX";

        private const string DefaultSerial = "0000";
        private const string DefaultVersion = "2.0";

        /// <summary>
        /// VID: _VID_ PID: _PID_ No: _DescrIndSerial_(_SerialStr_)
        /// </summary>
        private const string VidPidNumerFormat = "VID: {0} PID: {1} No: {2}";
        /// <summary>
        /// ApList_0204: ver.2.0, s/n: 0000
        /// </summary>
        private const string FullNameFormat = "{0}: ver.{1}, s/n: {2}";
        /// <summary>
        /// (SV2.1)
        /// </summary>
        private const string SoftwareVersionInfoTextFormat = " (SV{0})";
        /// <summary>
        /// (1AB6)
        /// </summary>
        private const string HexVersionInfoTextFormat = "({0})";
        /// <summary>
        /// ApList - V20.40 #0009, 1MW, +3V (SV1.2)
        /// </summary>
        private const string FullInfoTextFormat = "{0} - V{1} #{3}, {4}, {5} {6}";
        /// <summary>
        /// ApList - Full Modules [DEMO]
        /// </summary>
        private const string DemoInfoTextFormat = "{0} - {1} [DEMO]";
        /// <summary>
        /// S.0003
        /// </summary>
        private const string SeqIDFormat = "S.{0}";
        /// <summary>
        /// B.753
        /// </summary>
        private const string UsbIDFormat = "B.{0}";
        /// <summary>
        /// ApList(#0203)
        /// </summary>
        private const string FriendlyIDFormatProduction = "{0}(#{1})";
        /// <summary>
        /// ApList
        /// </summary>
        private const string FriendlyIDFormatDemo = "{0}";

        #region Instance Counter / ID

        private static Int32 InstanceCounter  = 0;

        private string _hexfile;
        /// <summary>
        /// HEX file name for the actual functionality.
        /// </summary>
        public string HexFile
        {
            get { return this._hexfile; }
            set { this._hexfile = value; }
        }


        /// <summary>
        /// Bitmask of up to 64 handed out handles for linked coordinators.
        /// </summary>
        private UInt64 LinkedCoordinatorsMask;

        /// <summary>
        /// Can still link device?
        /// </summary>
        public Boolean CanStillLink
        {
            // Without a USB device only the first link is allowed; with a device, links are
            // allowed until all 64 handle bits are used.
            get
            {
                if (!this.IsDevicePresent)
                {
                    return (LinkedCoordinatorsMask == 0);
                }
                else
                {
                    return (~LinkedCoordinatorsMask != 0);
                }
            }
        }

        /// <summary>
        /// Count of coordinators linked to this device
        /// </summary>
        public Int32 LinkedCount
        {
            get { return this.LinkedCoordinators.Count; }
        }

        /// <summary>
        /// Parallel dictionary to bitmask for indexed access to coordinators.
        /// </summary>
        private Dictionary<Int32, ViewModelCoordinatorBase> LinkedCoordinators;
        #endregion

        #region Instance Counter / ID
        private Int32 InstanceSeqNr;

        /// <summary>
        /// return this instance's own object
        /// </summary>
        public object ThisObject
        {
            get
            {
                return (object)this;
            }
        }

        #endregion

        #region Constructor (s)

        public DeviceInfo()
        {
            ///
            /// for a singele device info, we will need a separate instance 
            /// of the device info eeprom data storage!
            /// 
            this.EepromData = new Byte[DeviceInfo.EepromInfoLength];
            this.Config     = new Byte[DeviceInfo.EepromInfoConfigLength];
            this.Header     = new Byte[DeviceInfo.EepromHeaderLength];

            this.Name                   = "";
            this.Version                = "";
            this.Serial                 = "";
            this.Product                = "";
            this.Manufacturer           = "";
            this.CustomerInfoCompany    = "";
            this.CustomerInfoAddress    = "";
            this.CustomerInfoCity       = "";
            this.CustomerInfoCountry    = "";
            this.MaxBufferSize          = DefaultMaxBufferSize;
            this.DeviceDescriptor       = new USB_DEVICE_DESCRIPTOR();

            // Each instance gets the next number from a static counter; ID shows it as "S.n" while
            // no USB device is set.
            this.InstanceSeqNr = DeviceInfo.InstanceCounter += 1;

            this.LinkedCoordinators = new Dictionary<Int32, ViewModelCoordinatorBase>();
        }

        public DeviceInfo(CyUSBDevice ud)
            : this()
        {
            // The device setter reads the EEPROM and the USB address at once, so a null device is
            // refused before that runs.
            if (ud == null) { throw new ArgumentNullException("DeviceInfo.ud"); }
            this.DAQDevice = ud;
        }

        public DeviceInfo(IDeviceModule dm)
            : this()
        {
            if (dm == null) { throw new ArgumentNullException("DeviceInfo.dm"); }

            this.Name = dm.GetModuleName();
            this.Manufacturer = DefaultManufacturer;
            this.Version = DefaultVersion;
            this.Serial = DefaultSerial;
            // A module without hardware starts in advanced mode with RAM size 3 and advanced
            // options text.
            this.RamSize = 3; // default: Advanced Mode
            this.DeviceModule = dm;
            this.OptionsText = Strings.OptionsTextAdvanced;

        }
        #endregion

        public bool IsDevicePresent
        {
            get
            {
                return this.DAQDevice != null;
            }
        }

        public Boolean IsOwnDevice
        {
            get
            {
                return IsDevicePresent && this.isVIDPIDOk(this.DeviceDescriptor.idVendor, this.DeviceDescriptor.idProduct);
            }
        }

        public Boolean IsEmptyDevice
        {
            get
            {
                // 0x4B4/0x8613 marks an empty device, which has no info block yet.
                return IsDevicePresent && this.DeviceDescriptor.idVendor  == 0x4B4
                                       && this.DeviceDescriptor.idProduct == 0x8613;
            }
        }

        public Boolean IsForeignDevice
        {
            get
            {
                return IsDevicePresent && !IsEmptyDevice  && !IsOwnDevice;
            }
        }

        public bool IsDeviceModuleLinked
        {
            get { return this.DeviceModule != null; }
        }
        #region USB / EEPROM

        private CyUSBDevice _daqdevice;
        public CyUSBDevice DAQDevice
        {
            get { return this._daqdevice; }
            // Setting a device reads its info block from the EEPROM right away, so the device must
            // answer vendor requests at that point; null throws here.
            set {
                this._daqdevice = value;
                this.UsbFX2 = new USBFX2(this._daqdevice);

                this.ReadCyEEPROMinfo();
                this.UsbAdr = this.DAQDevice.USBAddress;
            }
        }

        private USBFX2 _usbFX2;
        /// <summary>
        /// The Cypress adapter to get access to special firmware commands.
        /// </summary>
        public USBFX2 UsbFX2
        {
            get { return this._usbFX2; }
            private set { this._usbFX2 = value; }
        }

        /// <summary>
        /// USB device descriptor as read from the device.
        /// </summary>
        private USB_DEVICE_DESCRIPTOR DeviceDescriptor;

        /// <summary>
        /// Input I2C pipe address for I2C common calls.
        /// </summary>
        private Byte UsbAdr { get; set; }
        #endregion
        /// <summary>
        /// Stores value of last RAM size text
        /// read from the hardware. Later used to 
        /// construct FullInfoText.
        /// </summary>
        private String hrdRamSizeText { get; set; }

        /// <summary>
        /// Stores value of last Options text
        /// read from the hardware.
        /// </summary>
        private String hrdOptionsText { get; set; }


        #region Device Module & Hardware
        /// <summary>
        /// module for navigation
        /// </summary>
        public IDeviceModule DeviceModule
        {
            get { return this._devicemodule; }
            set
            {
                this._devicemodule = value;
                this.SetupDeviceModule();
            }

        }
        private IDeviceModule _devicemodule;

        /// <summary>
        /// hardware for control... may be null, every time when we don't know the device type!
        /// </summary>
        public IHardware DeviceHardware
        {
            get { return this._devicehardware; }
            private set { this._devicehardware = value; }
        }
        private IHardware _devicehardware;
        #endregion

        //
        // Device Information Fields
        //
        private Byte[] EepromData;
        /// <summary>
        /// First 8 bytes of the EEPROM that hold an header of file and data area.
        /// </summary>
        private Byte[] Header;
        /// <summary>
        /// First 16 bytes of the EEPROM that hold special device configuration.
        /// </summary>
        private Byte[] Config;

        /// <summary>
        /// device name as stored in EEPROM
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// device version as stored in EEPROM
        /// </summary>
        public String Version { get; set; }

        /// <summary>
        /// device serial number as stored in EEPROM
        /// </summary>
        public String Serial { get; set; }

        /// <summary>
        /// device ram size as extracted from EEPROM
        /// </summary>
        public Byte RamSize { get; set; }

        /// <summary>
        /// device current mode type as extracted from EEPROM
        /// </summary>
        public Byte Mode { get; set; }

        private const Int32 DefaultMaxBufferSize = 4096;
        private Int32 _maxbuffersize;
        /// <summary>
        /// device max. buffer size as extracted from chosen options above
        /// </summary>
        public Int32 MaxBufferSize
        {
            get { return this._maxbuffersize; }
            private set { this._maxbuffersize = value; }
        }

        /// <summary>
        /// device FPGA as extracted
        /// </summary>
        public Boolean IsFPGAPresent { get; private set; }

        /// <summary>
        /// device product text as stored in EEPROM
        /// </summary>
        public String Product { get; set; }

        /// <summary>
        /// device date/time as stored in EEPROM
        /// </summary>
        public String Date { get; set; }

        /// <summary>
        /// device vendor as stored in EEPROM - same like Manufacturer1
        /// </summary>
        public String Manufacturer { get; set; }
        public String Manufacturer1 { get; set; }

        /// <summary>
        /// device company data as stored in EEPROM
        /// </summary>
        public String CustomerInfoCompany { get; set; }

        /// <summary>
        /// device address data as stored in EEPROM
        /// </summary>
        public String CustomerInfoAddress { get; set; }

        /// <summary>
        /// device city data as stored in EEPROM
        /// </summary>
        public String CustomerInfoCity { get; set; }

        /// <summary>
        /// device country data as stored in EEPROM
        /// </summary>
        public String CustomerInfoCountry { get; set; }

        /// <summary>
        /// extra information as stored in EEPROM
        /// </summary>
        public String ExtraInfo { get; set; }

        //
        // Convies Data
        //
        /// <summary>
        /// full name composed of device name, version and serial as stored in EEPROM
        /// </summary>
        public string FullName
        {
            get
            {
                return string.Format(FullNameFormat,this.Name,this.Version,this.Serial);
            }
        }

        /// <summary>
        /// speaking VID PID identification
        /// </summary>
        public String VidPidNumer
        {
            get
            {
                return String.Format(VidPidNumerFormat,this.DeviceDescriptor.idVendor,this.DeviceDescriptor.idProduct, this.DeviceDescriptor.iSerialNumber);
            }
        }
       
        /// <summary>
        /// keeping user name to book station
        /// </summary>
        public String UserName { get; set; }
        public Int32 LastUsedDeviceModeIndex { get; set; }

        /// <summary>
        /// convenient RAM size name e.g. 1MW
        /// </summary>
        public String RamSizeText
        {
            get
            {
                // MaxBufferSize counts words: 4096 shows as "4KW", and 1048576 as "1MW".
                Int32 temp = this.MaxBufferSize/ 1024; // get size relate to the kilo words
                if (temp < 1024)
                {

                    return string.Format("{0}KW", temp);
                }
                else
                {
                    temp /= 1024; // get size relate to the mega words
                    return string.Format("{0}MW", temp);
                }
            }
        }

        /// <summary>
        /// Shortname:Enumeration or BusBeeAdr
        /// </summary>
        public String ID
        {
            get
            {
                if (this.DAQDevice == null)
                {
                    return String.Format(DeviceInfo.SeqIDFormat, this.InstanceSeqNr);
                }
                else
                {
                    return String.Format(DeviceInfo.UsbIDFormat, this.UsbAdr);
                }
            }
        }

        /// <summary>
        /// Friendly User ID: DeviceName#Serial
        /// </summary>
        public String FriendlyID
        {
            get
            {
                if (this.DAQDevice != null)
                {
                    // Production IDs add the serial, as in "ApList(#0203)"; without a USB device
                    // only the name is shown.
                    return string.Format(FriendlyIDFormatProduction,this.Name,this.Serial);
                }
                else
                {
                    return string.Format(FriendlyIDFormatDemo, this.Name);
                }
            }
        }

        public string IniConfigName
        {
            get
            {
                return string.Format("{0}_{1}", this.FriendlyID, Helpers.GetModeDescription((DeviceModeType)this.IniDeviceMode));
            }
        }

        public Int32 IniDeviceMode{ get; set; }

        /// <summary>
        /// just some extra byte for future use
        /// </summary>
        public Byte ExtraB
        {
            get { return this.Config[1]; }
            set { this.Config[1] = value; }
        }
        /// <summary>
        /// just some extra byte for future use
        /// </summary>
        public Byte ExtraC
        {
            get { return this.Config[2];  }
            set { this.Config[2] = value; }
        }
        /// <summary>
        /// just some extra byte for future use
        /// </summary>
        public Byte ExtraD
        {
            get { return this.Config[3]; }
            set { this.Config[3] = value; }
        }

        /// <summary>
        /// software version text
        /// </summary>
        public String SoftwareVersionText
        {
            get
            {
                if (this.IsDeviceModuleLinked)
                {
                    return string.Format(SoftwareVersionInfoTextFormat, this.DeviceModule.GetModuleVersion());
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// hex file version text
        /// </summary>
        public String HexVersionText
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(this.HexFile))
                {
                    Int32 lastDot = this.HexFile.LastIndexOf(".");
                    Int32 firstDot = this.HexFile.IndexOf(".");
                    // The version is the text between the first and the last dot, and needs at
                    // least 3 characters: "fw.1AB6.hex" gives "(1AB6)", and "fw.12.hex" gives
                    // nothing.
                    if (lastDot > 0 && firstDot > 0 && lastDot - firstDot >= 4 )
                    {
                        String version = this.HexFile.Substring(firstDot + 1, lastDot - firstDot - 1);
                        return string.Format(HexVersionInfoTextFormat, version);
                    }
                }
                return "";
            }
        }

        public String FullInfoText
        {
            get
            {
                // Index {2}, the hex version, is passed but the format never uses it; the RAM text
                // is the one saved from the hardware, not the current RamSizeText.
                return string.Format(FullInfoTextFormat,
                                            this.Name,
                                            this.Version,
                                            this.HexVersionText,
                                            this.Serial,
                                            hrdRamSizeText,
                                            this.OptionsText,
                                            SoftwareVersionText);

            }
        }


        public String DemoInfoText
        {
            get
            {
                return string.Format(DemoInfoTextFormat, this.Name, this.OptionsText);
            }
        }


        public String DeviceInfoText
        {
            get
            {
                if (this.DAQDevice != null)
                {
                    return this.FriendlyID;
                }
                else
                {
                    return this.DemoInfoText;
                }
            }
        }

        /// <summary>
        /// Option text.
        /// </summary>
        private String _optionstext;
        /// <summary>
        /// Changable Options text.
        /// </summary>
        public String OptionsText
        {
            get { return this._optionstext; }
            set { this._optionstext = value; }
        }

        #region Hand out linkages

        /// <summary>
        /// Hands out a free link handle.
        /// </summary>
        /// <returns>Free handle to be passed to LinkCoordinator</returns>
        public Int32 GetNewLinkHandle()
        {
            // -1 means no handle is free; LinkCoordinator turns that value down.
            if (this.CanStillLink == false)
            {
                return -1;
            }
            UInt64 mask = 1;
            for (Int32 i = 0; i < 64; i++)
            {
                if ((this.LinkedCoordinatorsMask & mask) == 0)
                {
                    return i;
                }
                mask <<= 1;
            }
            return -1;  //not found
        }

        /// <summary>
        /// Links a ViewModelCoordinatorBase to this device.
        /// </summary>
        /// <param name="crd">ViewModelCoordinatorBase to be linked</param>
        /// <param name="handle">Handle received from GetNewLinkHandle</param>
        /// <returns>True upon success</returns>
        public Boolean LinkCoordinator(ViewModelCoordinatorBase crd, Int32 handle)
        {
            if (handle < 0 || handle >= 64)
            {
                return false;   // illegal index
            }
            // The handle is shifted as UInt64, so handles up to 63 fit; a 32-bit shift would wrap
            // at 32.
            UInt64 mask = (UInt64)1 << handle;
            if ((this.LinkedCoordinatorsMask & mask) != 0)
            {
                return false;   // already linked to this handle
            }
            this.LinkedCoordinatorsMask |= mask;
            // The mask bit and the dictionary entry change together, which keeps LinkedCount equal
            // to the number of set bits.
            this.LinkedCoordinators.Add(handle, crd);
            return true;
        }

        /// <summary>
        /// Unlinks a ViewModelCoordinatorBase from this device.
        /// </summary>
        /// <param name="handle">Handle of linked coordinator (obtained with LinkCoordinator)</param>
        /// <returns>True upon success</returns>
        public Boolean UnLinkCoordinator(Int32 handle)
        {
            if (handle < 0 || handle >= 64)
            {
                return false;   // illegal index
            }
            UInt64 mask = (UInt64)1 << handle;
            if ((this.LinkedCoordinatorsMask & mask) == 0)
            {
                return false;   // not linked to this handle
            }
            this.LinkedCoordinatorsMask &= ~mask;
            this.LinkedCoordinators.Remove(handle);
            return true;
        }

        #endregion Hand out linkages


        /// <summary>
        /// VID PID pairs list
        /// </summary>
        private static readonly Tuple<Int32, Int32>[] AllowedVIDPIDs = 
            {   new Tuple<Int32, Int32>(0x1781,0x0F00),
                new Tuple<Int32, Int32>(0x1781,0x0F01),
                new Tuple<Int32, Int32>(0x1781,0x0F03),
                new Tuple<Int32, Int32>(1204,34323)};

        /// <summary>
        /// check against list above
        /// </summary>
        /// <param name="v"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        private Boolean isVIDPIDOk(UInt16 v, UInt16 p)
        {
            for (Int32 i = 0; i < DeviceInfo.AllowedVIDPIDs.Length; i++)
            {
                if (DeviceInfo.AllowedVIDPIDs[i].Item1 == v && DeviceInfo.AllowedVIDPIDs[i].Item2 == p)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return FullName;
        }

        #region Cypress EEPROM from RAM

        /// <summary>
        /// fill attributes using EEPROM column data
        /// copies the portions of the byte{array} into
        /// the attributer for the native device info use.
        /// </summary>
        private void FillDeviceInfo()
        {
            try
            {
                // Parsing starts after the 8-byte header: the 16 config bytes come first, then
                // each string as a big-endian 2-byte length and its UTF-8 bytes, in the same order
                // FillEepromData writes them.
                Int32 pos = Header.Length;
                Int32 len = EepromInfoConfigLength;

                Array.Copy(EepromData, pos, Config, 0, len);
                pos += len;

                // extract each configuration string's length 
                // the following, implicit order applies:
                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                // A length that runs past the buffer throws, and the catch below then sets every
                // string to the not-set text and both RamSize and Mode to zero.
                Name = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                Version = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                Serial = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                Manufacturer1 = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                Date = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                CustomerInfoCompany = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                CustomerInfoAddress = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                CustomerInfoCity = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                CustomerInfoCountry = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                len = EepromData[pos++] << 8;
                len += EepromData[pos++];   // UTF-8 string
                ExtraInfo = System.Text.Encoding.UTF8.GetString(EepromData, pos, len);
                pos += len;

                // derive and show ram size
                RamSize = this.Config[0];
                RamSize &= 0x03; // real ram mode

                // show device operating mode
                Mode = this.Config[0];
                Mode &= 0xF0; // operating mode high nibble
                Mode >>= 4;

                // The options are looked up only after RamSize and Mode are set, because the
                // buffer size and options text depend on both.
                this.SetupDeviceHardware();

            }
            catch
            {
                Array.Clear(Config, 0, EepromInfoConfigLength);
                Name = Version = Serial = Manufacturer1 = Date = CustomerInfoCompany = CustomerInfoAddress = CustomerInfoCity = CustomerInfoCountry = ExtraInfo = Strings.ValueNotSetText;
                RamSize = Mode = 0;
            }
        }

        /// <summary>
        /// Create a new EEPROM Configuration Data 
        /// block based on configured attributes.
        /// </summary>
        /// <returns>number of bytes sotored, including the leading header</returns>
        private Int32 FillEepromData()
        {
            Int32 RowSize, Row;
            Int32 TotalSize = 0;

            Array.Clear(Header, 0, EepromHeaderLength);

            try
            {
                Array.Clear(EepromData, 0, EepromInfoLength);

                // The mode keeps only its low 4 bits and the RAM size its low 2 bits, so Mode 0x12
                // and RamSize 5 become 0x21.
                this.Config[0] = (Byte)(((this.Mode & 0x0F) << 4) | (this.RamSize & 0x03));

                Row = EepromHeaderLength;
                RowSize = EepromInfoConfigLength;
                Array.Copy(this.Config, 0, EepromData, Row, RowSize);
                Row += RowSize;

                //Adding UTF8 bytes to save all possible languages
                //First two bytes - high and low byte of UTF-8 string length
                //The rest - bytes of UTF-8 string

                byte[] UTF8StringByte;

                // 2VAR SHORT NAME
                if (Name.Length > MaxNameLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Name.Substring(0, MaxNameLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Name);
                }

                RowSize = UTF8StringByte.Length;
                // The length is stored high byte first, the order FillDeviceInfo reads it back.
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 3VAR PRODUCT VERSION
                if (Version.Length > MaxVersionLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Version.Substring(0, MaxVersionLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Version);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                if (Serial.Length > MaxSerialLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Serial.Substring(0, MaxSerialLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Serial);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                if (Manufacturer1.Length > MaxVendorLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Manufacturer1.Substring(0, MaxVendorLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Manufacturer1);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 5VAR MANUFACTURING DATE
                if (Date.Length > MaxDateLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Date.Substring(0, MaxDateLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(Date);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 7VAR VENDOR COMPANY
                if (CustomerInfoCompany.Length > MaxCustomerCompanyLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCompany.Substring(0, MaxCustomerCompanyLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCompany);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 8VAR VENDOR ADDRESS
                if (CustomerInfoAddress.Length > MaxCustomerAddressLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoAddress.Substring(0, MaxCustomerAddressLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoAddress);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 9VAR VENDOR CITY
                if (CustomerInfoCity.Length > MaxCustomerCityLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCity.Substring(0, MaxCustomerCityLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCity);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 10VAR VENDOR COUNTRY
                if (CustomerInfoCountry.Length > MaxCustomerCountryLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCountry.Substring(0, MaxCustomerCountryLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(CustomerInfoCountry);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                // 12VAR EXTRA INFORMATION
                if (ExtraInfo.Length > MaxExtraInfoLen)
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(ExtraInfo.Substring(0, MaxExtraInfoLen));
                }
                else
                {
                    UTF8StringByte = Encoding.UTF8.GetBytes(ExtraInfo);
                }
                RowSize = UTF8StringByte.Length;
                EepromData[Row++] = (Byte)((RowSize & 0xFF00) >> 8);
                EepromData[Row++] = (Byte)(RowSize & 0xFF);
                Array.Copy(UTF8StringByte, 0, EepromData, Row, RowSize);
                Row += RowSize;

                TotalSize = Row;

                #region Header fill the gap of first eight bytes

                // The first header word is the little-endian byte count of the block, header and
                // config included, so a 150-byte block gives 0x96, 0x00, 0x00, 0x00.
                Header[0] = (Byte)(Row & 0xFF); // included header length
                Header[1] = (Byte)((Row & 0xFF00) >> 8);
                Header[2] = (Byte)((Row & 0xFF0000) >> 16);
                Header[3] = (Byte)((Row & 0xFF000000) >> 24);

                // The second header word is the total size plus 323, which ReadCyEEPROMinfo checks
                // to accept the block; for a total of 150 bytes it stores 473.
                Row += 323;

                Header[4] = (Byte)(Row & 0xFF);
                Header[5] = (Byte)((Row & 0xFF00) >> 8);
                Header[6] = (Byte)((Row & 0xFF0000) >> 16);
                Header[7] = (Byte)((Row & 0xFF000000) >> 24);

                #endregion

                // The header is copied in last because the sizes it holds are only known once
                // every string has been written.
                Array.Copy(Header, 0, EepromData, 0, EepromHeaderLength);
            }
            catch
            {
                // if something has gone wrong - clear data 
                Array.Clear(EepromData, 0, EepromInfoLength);
                TotalSize = 0;
                throw;
            }
            return TotalSize;
        }

        /// <summary>
        /// Configure capabilites of this device as defined
        /// by its hardware module.
        /// </summary>
        private void SetupDeviceModule()
        {
            if (this._devicemodule == null)
            {
                // The FPGA is reset only while the old hardware and a hex file are still set, so
                // this must come before both are cleared.
                if (this.DeviceHardware != null && !String.IsNullOrWhiteSpace(this.HexFile))
                {
                    // restore device to standard function
                    this.ResetFPGA();
                }
                DeviceHardware = null;
                HexFile = null;
            }
            else
            {
                this.DeviceHardware = this._devicemodule.GetHardware(this);
                this.SetupDeviceHardware();
            }
        }

        private void SetupDeviceHardware()
        {
            if (this.DeviceHardware != null)
            {
                // RamSize must already be known; a negative buffer size from the hardware is
                // raised to 0.
                Int32 temp = Convert.ToInt32(this.DeviceHardware.GetOption(OptionKey.okMaxBufferSize, this.RamSize));
                if (temp < 0)
                {
                    temp = 0;
                }
                this.MaxBufferSize = temp;
                this.OptionsText = this.DeviceHardware.GetOption(OptionKey.okOptionsText, this.Mode) as String;
                this.hrdRamSizeText = RamSizeText;
                this.hrdOptionsText = OptionsText;
                // The okFPGAPresent option is unboxed straight to Boolean, so the hardware must
                // return a bool for it.
                IsFPGAPresent = (Boolean)this.DeviceHardware.GetOption(OptionKey.okFPGAPresent, null);
                // setup FPGA functionality
                if (this.IsDevicePresent && this.IsFPGAPresent && !String.IsNullOrWhiteSpace(this.HexFile))
                {
                    this.LoadFPGA(this.HexFile);
                }
            }
            else
            {
                this.MaxBufferSize = DeviceInfo.DefaultMaxBufferSize;
                this.OptionsText = "";

            }
        }


        /// <summary>
        /// writes a firmware file into the Cypress EEPROM
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="progress"></param>
        public void WriteCyEEPROM( String filename, Action<String> progress)
        {
            if (this.IsDevicePresent)
            {
                Int32 len_max = USBFX2.MAX_ENDP0_SIZE;
                Byte[] buf = new Byte[len_max];

                // read in complete file for confortable access
                FileStream fs = new FileStream(filename, FileMode.Open);
                Int32 filelen = (int)fs.Length;

                Int32 len_total = filelen;
                byte[] hdr = new byte[filelen];
                BinaryReader hexfile = new BinaryReader(fs);
                hexfile.Read(hdr, 0, filelen);
                hexfile.Close();

                // The same 0xB0/0xB7 ... 0xB8 order frames the info block write in
                // WriteCyEEPROMinfo.
                this.UsbFX2.WriteRequest((Byte)0xB0, 0);

                this.UsbFX2.WriteRequest((Byte)0xB7, 0);

                // transfer data from the file
                DAQDevice.ControlEndPt.Target = CyConst.TGT_DEVICE;
                DAQDevice.ControlEndPt.ReqType = CyConst.REQ_VENDOR;
                DAQDevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
                DAQDevice.ControlEndPt.ReqCode = (Byte)0xA2;
                DAQDevice.ControlEndPt.TimeOut = 5000;

                DAQDevice.ControlEndPt.Index = 0;

                // break file transfer into chunks for transfer
                Int32 count = len_total;
                Int32 displayPercent = 0;
                UInt16 addr = 0;
                // addr is 16 bits, so a file of 65536 bytes or more wraps the address and the loop
                // never ends.
                while (addr < len_total)
                {
                    DAQDevice.ControlEndPt.Value = addr;
                    // The last chunk sends only the bytes that remain; all earlier ones send a
                    // full 64 bytes.
                    if (len_total - addr < len_max)
                    {
                        Int32 rest = len_total - addr;
                        Array.Copy(hdr, (int)addr, buf, 0, rest);
                        DAQDevice.ControlEndPt.Write(ref buf, ref rest);
                    }
                    else
                    {
                        Array.Copy(hdr, (int)addr, buf, 0, len_max);
                        DAQDevice.ControlEndPt.Write(ref buf, ref len_max);
                    }

                    Double percent = 100.0 * addr / count;
                    if (percent < 0.0) { percent = 0.0; }
                    if (percent > 100.0) { percent = 100.0;}

                    int newPercent = ((int)percent / 1);
                    if (newPercent > displayPercent)
                    {
                        progress(String.Format(Strings.MsgProgressEEFirmwareWrite, newPercent));
                        displayPercent = newPercent;
                    }
                    // len_max is never changed, even in the short last chunk, so addr always steps
                    // by 64.
                    addr += (UInt16)len_max;
                }

                UsbFX2.WriteRequest((Byte)0xB8, 0);
            }
        }

        /// <summary>
        /// loads a firmware file into the Cypress RAM
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="progress"></param>
        public void WriteCyRAM(String filename, Action<String> progress)
        {
            // read in complete file for confortable access
            FileStream file_ram = new FileStream(filename, FileMode.Open);
            Int32 filelen = (Int32)file_ram.Length;
            Byte[] hdr = new byte[filelen];
            BinaryReader hexfile = new BinaryReader(file_ram);
            hexfile.Read(hdr, 0, filelen);
            hexfile.Close();

            UInt32 length;
            const UInt32 sb_size = 0x4000;
            Byte[] buf = new Byte[sb_size];
            UInt16 offset, i;
            Int32 displayPercent;

            // A firmware image whose first byte is not 0xC2 is skipped without an error.
            if ((hdr)[0] != 0xC2)
            {
                // This is not a cypress FX2 firmware file. Wrong type selected
                return;
            }
            else
            {
                // RAM loading is done only for the device reported as 1204/34323; any other device
                // returns with nothing written.
                if (this.DAQDevice.VendorID == 1204 && this.DAQDevice.ProductID == 34323)
                {
                    // Initialize the buffer to 0xFF.
                    for (i = 0; i < sb_size; i++)
                    {
                        buf[i] = 0xff;
                    }

                    // Records start after the 8-byte file header; each has a 2-byte count and a
                    // 2-byte address, both high byte first, then its data bytes.
                    length = 8;
                    while (true)
                    {
                        UInt32 count = (UInt32)(((hdr[length] << 8)) | hdr[length + 1]); // received bytes count
                        offset = (UInt16)(((hdr[length + 2] << 8)) | hdr[length + 3]); // start address
                        length += 4;

                        // A record that would fall outside the 16K buffer ends parsing, and the
                        // records read so far are still loaded.
                        if (count > sb_size || offset >= sb_size)
                        {
                            // The count or offsets exceed the buffer size. Truncate the data at 16KB.
                            break;
                        }

                        // Parsing stops when fewer than two bytes remain, so a record at the very
                        // end of the file is not copied.
                        if (length >= (UInt32)(filelen - 1))
                        {
                            break;
                        }

                        for (; count != 0; count--)
                        {
                            // Read 1 byte from the file and update the buffer at appropriate location
                            buf[offset++] = hdr[length++];
                        }
                    }

                    Int32 len = 1;
                    Byte[] valTarg = new Byte[len];
                    Int32 len_max = USBFX2.MAX_ENDP0_SIZE;
                    Byte[] writebuf = new Byte[len_max];

                    DAQDevice.ControlEndPt.Target = (Byte)0;
                    DAQDevice.ControlEndPt.ReqType = CyConst.REQ_VENDOR;
                    DAQDevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;

                    DAQDevice.ControlEndPt.Index = 0;

                    DAQDevice.ControlEndPt.ReqCode = (Byte)0xA0;
                    DAQDevice.ControlEndPt.TimeOut = 5000;

                    // Reset CY before Writing Firmware to Device
                    DAQDevice.ControlEndPt.Value = 0xE600; // Address of the CPUCS located on Internal Memory Space
                    valTarg[0] = 1; // Assert RESET#
                    DAQDevice.ControlEndPt.XferData(ref valTarg, ref len);

                    // break file transfer into chunks for transfer
                    Int32 lastPercent = 0;
                    displayPercent = 0;
                    // The whole 16K buffer is sent in 64-byte chunks whatever size the file is.
                    for (UInt16 addr = 0; addr < sb_size; addr += (UInt16)len_max)
                    {
                        Int32 count = (Int32)(sb_size - addr);
                        if (count > len_max)
                            count = len_max;

                        Array.Copy(buf, (int)addr, writebuf, 0, count);

                        DAQDevice.ControlEndPt.Value = addr;
                        DAQDevice.ControlEndPt.XferData(ref writebuf, ref count);

                        displayPercent = (Int32)(100 * addr / sb_size);
                        if (displayPercent != lastPercent)
                        {
                            progress(String.Format(Strings.MsgProgressEEFirmwareWrite, displayPercent));
                            lastPercent = displayPercent;
                        }
                    }

                    // De-assert the RESET# pin on the CY to have it re-enumerate
                    DAQDevice.ControlEndPt.Value = 0xE600;
                    valTarg[0] = 0; // Clear RESET#
                    DAQDevice.ControlEndPt.XferData(ref valTarg, ref len);
                }
            }
        }

        /// <summary>
        /// reads the device info block from the EEPROM and fills the attributes.
        /// </summary>
        public void ReadCyEEPROMinfo()
        {
            if( this.IsDevicePresent == false) { return; }

            Int32 eepromsize = EepromInfoLength;
            Int32 maxlen = 0x80; // readout in chunks of max. 128 byte
            Byte[] temp = new Byte[maxlen];

            this.DAQDevice.ControlEndPt.Target = (Byte)0;
            this.DAQDevice.ControlEndPt.ReqType = (Byte)CyConst.REQ_VENDOR;
            this.DAQDevice.ControlEndPt.ReqCode = (Byte)0xA2;
            this.DAQDevice.ControlEndPt.TimeOut = 5000;
            this.DAQDevice.ControlEndPt.Index = 0;

            this.DAQDevice.GetDeviceDescriptor(ref this.DeviceDescriptor);

            this.Manufacturer = this.DAQDevice.Manufacturer;
            this.Product = this.DAQDevice.Product;

            bool cleardata = true;
            // An empty device reports 0x4B4/0x8613 and has no info block to read, so its buffer is
            // cleared and the fields fall back to the not-set text.
            if (!IsEmptyDevice)
            {
                // we have our own device! Either V1.3-51 (or higher) or V2+
                // read data from EEPROM and extract data stream size
                UInt16 addr = EepromInfoStartAddress; // AICEx Information Block start address - loacted bbefore of scrambled EEPROM area.

                while (eepromsize > 0)
                {
                    DAQDevice.ControlEndPt.Value = addr;
                    Int32 len = maxlen;
                    DAQDevice.ControlEndPt.Read(ref temp, ref len);
                    // A short read leaves cleardata true, so a partly read block is wiped before
                    // it is parsed.
                    if (len != maxlen)
                    {
                        cleardata = true;
                        break;
                    }

                    // Each 128-byte chunk lands at its offset inside the 2K buffer, so the header
                    // read from the first chunk sits at index 0 to 7.
                    Array.Copy(temp, 0, EepromData, addr - EepromInfoStartAddress, maxlen);

                    if (addr == EepromInfoStartAddress)
                    {
                        int b1 = EepromData[0];
                        int b2 = EepromData[1];
                        int b3 = EepromData[2];
                        int b4 = EepromData[3];

                        int totalsize = b1 | (b2 << 8) | (b3 << 16) | (b4 << 24);

                        int d1 = EepromData[4];
                        int d2 = EepromData[5];
                        int d3 = EepromData[6];
                        int d4 = EepromData[7];

                        int datasize = d1 | (d2 << 8) | (d3 << 16) | (d4 << 24);

                        // The info block is accepted only when the total size is positive and the
                        // second header word equals it plus 323, the same offset FillEepromData
                        // writes; change both together or every block reads as empty.
                        if ((0 < totalsize) && (datasize == totalsize + 323))
                        {
                            // Once the header is valid the loop reads only as far as the stored
                            // total, rounded up to whole 128-byte chunks, instead of the full 2K.
                            eepromsize = totalsize;
                            cleardata = false;
                        }
                    }

                    addr += (UInt16)maxlen;
                    eepromsize -= maxlen;
                }
            }
            if (cleardata)
                Array.Clear(EepromData, 0, EepromInfoLength);
            this.FillDeviceInfo();
        }

        /// <summary>
        /// write the whole unit data to the connected DAQ-STICK. This will change all the DAQ-STICK persistent data.
        /// </summary>
        /// <param name="progress">Callback for progress information</param>
        public void WriteCyEEPROMinfo(Action<String> progress)
        {
            if (this.IsDevicePresent == false) { return; };

            Int32 totalsize = FillEepromData();
            if (totalsize == 0)
            {
                // empty info block for bootloaders
                return;
            }
            Int32 eepromsize = totalsize;
            Int32 displayPercent = 5;
            // lastPercent counts steps of displayPercent, so 10 / 5 gives 2, shown as 10 percent.
            Int32 lastPercent = 10 / displayPercent;

            Int32 maxlen = 0x80;
            Byte[] temp = new Byte[maxlen];

            // The 0xB0 and 0xB7 requests go before the EEPROM transfer and 0xB8 after it, the same
            // order used in WriteCyEEPROM.
            UsbFX2.WriteRequest((Byte)0xB0, 0);
            UsbFX2.WriteRequest((Byte)0xB7, 0);

            progress(string.Format(Strings.MsgProgressEEWrite, displayPercent));
            this.DAQDevice.ControlEndPt.Target = (Byte)CyConst.TGT_DEVICE;
            this.DAQDevice.ControlEndPt.ReqType = (Byte)CyConst.REQ_VENDOR;
            this.DAQDevice.ControlEndPt.Direction = (Byte)CyConst.DIR_TO_DEVICE;
            this.DAQDevice.ControlEndPt.ReqCode = (Byte)0xA2;
            this.DAQDevice.ControlEndPt.TimeOut = 5000;
            this.DAQDevice.ControlEndPt.Index = 0;
            progress(string.Format(Strings.MsgProgressEEWrite, lastPercent * displayPercent));
            UInt16 addr = EepromInfoStartAddress;

            while (eepromsize > 0)
            {
                this.DAQDevice.ControlEndPt.Value = addr;
                // Writes go in whole 128-byte chunks, so the last one also writes the cleared
                // bytes past the total size up to the chunk end.
                Array.Copy(EepromData, addr - EepromInfoStartAddress, temp, 0, maxlen);

                Int32 len = maxlen;
                this.DAQDevice.ControlEndPt.Write(ref temp, ref len);

                if (len != maxlen)
                    break;

                // The share written so far, this chunk included.
                Double pc = 100.0 * (totalsize - eepromsize + maxlen) / totalsize;
                if( pc < 0.0) { pc = 0.0; }
                if (pc > 100.0) { pc = 100.0;}

                Int32 display = (int)pc / displayPercent;
                if (display > lastPercent)
                {
                    progress(String.Format(Strings.MsgProgressEEWrite, display * displayPercent));
                    lastPercent = display;
                }

                addr += (UInt16)maxlen;
                eepromsize -= maxlen;
            }

            UsbFX2.WriteRequest((Byte)0xB8, 0);
        }

        #endregion

        #region FPGA handling

        /// <summary>
        /// make the selected firmware functional
        /// </summary>
        public Boolean ResetFPGA()
        {
            // no device connected
            if (this.DeviceHardware == null || !this.IsFPGAPresent)
            {
                return true;
            }

            try
            {
                // restore device to standard functionality
                // leave fsgp adapter routine

                if (!this.UsbFX2.WriteRequest((Byte)0xB0, 0))
                {
                    return false;
                }
                if (!this.UsbFX2.WriteRequest((Byte)0xB2, 0))
                {
                    return false;
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }

            return true;
        }


        /// <summary>
        /// load the FPGA configuration from a local HEX text file
        /// </summary>
        /// <param name="FpgaFilePath">local file name</param>
        public Boolean LoadFPGA(String FpgaFilePath)
        {
            // no device connected
            if (this.DeviceHardware == null || this.IsFPGAPresent == false)
            {
                return true;
            }
            if (String.IsNullOrWhiteSpace(FpgaFilePath)) { return true; }

            FileInfo fileFpga = new FileInfo(FpgaFilePath);
            if (fileFpga.Exists == false)
            {
                return false;
            }

            // leave fsgp adapter  routine
            if (!this.UsbFX2.WriteRequest((Byte)0xB0, 0))
            {
                return false;
            }
            // set fsgp adap
            if (!this.UsbFX2.WriteRequest((Byte)0xB3, 1))
            {
                return false;
            }
            //-- read whole file and clear Hex text string  -
            StreamReader sr = new StreamReader(fileFpga.FullName);
            String All = sr.ReadToEnd().TrimEnd();
            sr.Close();

            // The file is read as hex text, two characters to a byte, up to its last pair; a line
            // break at its end is not part of the image.
            Byte[] fw = new byte[All.Length / 2];
            String temp = "";
            for (Int32 i = 0; i < All.Length / 2; i++)
            {
                char c = All[i * 2];
                temp = c + All[i * 2 + 1].ToString(); ;
                // Any character that is not a hex digit, such as a line break, makes Byte.Parse
                // throw.
                fw[i] = Byte.Parse(temp, NumberStyles.AllowHexSpecifier);
            }
            Int32 maxPacket = USBFX2.MAX_ENDP0_SIZE;

            //-- transfer the data from the clear Hex text string to the FPGA data port -

            Byte[] buf = new Byte[USBFX2.MAX_ENDP0_SIZE];

            // maxPacket shrinks only for the last chunk, which is also the last time it is used.
            for (Int32 I = 0; I < fw.Length; I += maxPacket)
            {
                if (fw.Length - I < USBFX2.MAX_ENDP0_SIZE)
                {
                    maxPacket = fw.Length - I;
                }
                Array.Copy(fw, I, buf, 0, maxPacket);
                if (!this.UsbFX2.WriteRequest((Byte)0xB3, 2, 0x00, buf))
                {
                    return false;
                }
            }

            // links FPGA firmware to device controller within AICEx device
            if (!this.UsbFX2.WriteRequest((Byte)0xB3, 3))
            {
                return false;
            }

            // reset EP station
            if (!this.UsbFX2.EndPointsAbort())
            {
                return false;
            }
            if (!this.UsbFX2.EndPointsReset())
            {
                return false;
            }

            // set AICEx device to operating mode
            if (!this.UsbFX2.WriteRequest((Byte)0xB1, 0))
            {
                return false;
            }

            return true;
        }

        public Boolean StatusFPGA()
        {
            Byte[] rd = new Byte[1];
            // Only a status byte of 1 reports that the FPGA state changed.
            UsbFX2.ReadRequest((Byte)0xB4, 0, 0x00, ref rd);

            // no changes on FPGA state
            if (rd[0] != 1)
            {
                return false;
            } 
            return true;
        }
        #endregion FPGA handling
    }
}
