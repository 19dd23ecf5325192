using Infrastructure;

namespace ScopeLogicDAQ.Hardware
{
    /// <summary>
    /// The mixed-signal device layer. The FPGA family is the one LogicDAQ drives, so option
    /// decoding, capture, logger, pattern upload and sample unpacking come from that class; this
    /// one offers the analog modes with digital lanes and pattern generator, which share the low
    /// 16 bits of each sample word.
    /// </summary>
    internal class Hardware : LogicDAQ.Hardware.Hardware
    {
        /// <summary>
        /// max count of digital channels
        /// </summary>
        private const int DigitalChannelsMaxCount = 16;

        /// <summary>
        /// The analog modes of the device, with the texts of Helpers.GetFullModeDescription. The
        /// basic ones have mask 1, the advanced (pattern generator) ones 0, as in LogicDAQ.
        /// </summary>
        private static readonly OptionItem[] DeviceMode = new OptionItem[]
        {
           new OptionItem(OptionListKey.olkDeviceMode,10,"Analog 2ch, digital 16ch, 1xRam size, max 200MHz",DeviceModeType.dmtBasicAx2Dx16Rx1,1),
           new OptionItem(OptionListKey.olkDeviceMode,20,"Analog 2ch, 2xRam size, max 200MHz",DeviceModeType.dmtBasicAx2Dx0Rx2,1),
           new OptionItem(OptionListKey.olkDeviceMode,30,"PG 16ch, analog 2ch, 1xRam size,  max 200MHz",DeviceModeType.dmtAdvancedAx2PGx16Rx1,0),
           new OptionItem(OptionListKey.olkDeviceMode,40,"PG 8ch, analog: 2ch, digital: 8ch, 1xRam size, max 200MHz",DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1,0)
        };

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mDeviceMode;

        internal Hardware(DeviceInfo dinf) : base(dinf) { }

        /// <summary>
        /// retrieve constant parameters
        /// </summary>
        public override object GetOption(OptionKey ok, object arg)
        {
            if (ok == OptionKey.okDigitalChannelsMaxCount)
                return DigitalChannelsMaxCount;
            return base.GetOption(ok, arg);
        }

        /// <summary>
        /// The device-mode list is the module's own; every other list is the FPGA family's.
        /// </summary>
        public override OptionList GetOptionList(OptionListKey olk, object arg, bool forceclone)
        {
            if (olk != OptionListKey.olkDeviceMode)
                return base.GetOptionList(olk, arg, forceclone);
            if (mDeviceMode == null)
                mDeviceMode = new OptionList(DeviceMode);
            if (!forceclone)
                return mDeviceMode;
            return new OptionList(DeviceMode, true);
        }
    }
}
