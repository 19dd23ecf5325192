/*
 * Decodes a sampled 1-Wire bus signal on one digital channel into labelled items: resets, presence
 * answers, ROM commands, family code, serial number, CRC check and data bytes, or single bit
 * slots. InterpretData walks the samples once, measures each low and high run in SamplePeriod
 * steps, and drives the OneWirePhase state machine, whose setter records the edge positions each
 * phase needs. Finished slots feed GetData or GetSearchData, which build values LSB first, while
 * InterpreterStage decides what the next value means. SetSpeed loads standard or overdrive timings
 * and can switch them mid-capture on a reset length or an overdrive command. FormattedValue later
 * turns each stored payload into text using prefixes set by InterpretData.
 */
using System;
using System.Linq;

namespace ComponentsWPF.Interpreters
{
    /// <summary>
    /// Decoding state lives in instance fields, so one instance decodes one capture at a time;
    /// InterpretData re-initializes the fields the state machine relies on at the start of each
    /// call, and the payload type is what each item stores and FormattedValue receives.
    /// </summary>
    public class InterpreterOneWire : Infrastructure.Base.InterpreterBase<OneWireInterpreterPayloadType>
    {


        /// <summary>
        /// Timing limits come in pairs, Std for standard speed and Ovd for overdrive, and SetSpeed
        /// copies one set into the unsuffixed fields. They are compared with run lengths built from
        /// SamplePeriod, so they share its unit. A reset low between ResetToleratedMinTime and
        /// ResetMinTime is still labelled, but as a short reset.
        /// </summary>
        private const double ResetToleratedMinTimeOvd = 48;
        private const double ResetToleratedMinTimeStd = 240;

        /// <summary>
        /// ResetMinTimeOvd also serves as the floor for any reset in the RESET_PHASE decision,
        /// whatever mode is active.
        /// </summary>
        private const double ResetMinTimeOvd = 48;
        private const double ResetMinTimeStd = 480;

        /// <summary>
        /// Only checked in standard mode: a reset low of 48 to 80 switches decoding to overdrive
        /// timings.
        /// </summary>
        private const double ResetMaxTimeOvd = 80;

        /// <summary>
        /// After a reset, a low held for PresenceSamplingTime confirms a device answer; a confirmed
        /// pulse shorter than PresenceMinTime or longer than PresenceMaxTime is labelled as faulty.
        /// </summary>
        private const double PresenceMinTimeOvd = 8;
        private const double PresenceMinTimeStd = 60;

        private const double PresenceMaxTimeOvd = 24;
        private const double PresenceMaxTimeStd = 240;

        private const double PresenceSamplingTimeOvd = 4;
        private const double PresenceSamplingTimeStd = 30;

        /// <summary>
        /// Window for the high gap between the end of the reset and the start of the presence low;
        /// a low starting outside it is re-read as a new reset. CheckPresenceMaxStartTimeStd works
        /// out to 15 * 4 = 60.
        /// </summary>
        private const double CheckPresenceMinStartTimeOvd = 2;
        private const double CheckPresenceMinStartTimeStd = 15;

        private const double CheckPresenceMaxStartTimeOvd = 6;
        private const double CheckPresenceMaxStartTimeStd = 15 * PresenceSamplingTimeOvd;

        /// <summary>
        /// If the line stays high this long after the last rising edge, no presence is reported.
        /// </summary>
        private const double CheckPresenceMaxTimeOvd = 30;
        private const double CheckPresenceMaxTimeStd = 300;

        /// <summary>
        /// Minimum high time at the end of a slot before the slot counts as finished.
        /// </summary>
        private const double RecoveryTimeStd = 2;
        private const double RecoveryTimeOvd = 1;

        /// <summary>
        /// A slot low shorter than SlotStartLowMinTime is dropped as a glitch, and SlotStartLowTime
        /// plus SlotDiscriminationTime is the threshold at or below which a slot reads as 1: 6 + 15
        /// = 21 standard and 2 + 1.5 = 3.5 overdrive.
        /// </summary>
        private const double SlotStartLowMinTimeStd = 1;
        private const double SlotStartLowTimeStd = 6;
        private const double SlotStartLowMaxTimeStd = 15;

        private const double SlotStartLowMinTimeOvd = 0.9;
        private const double SlotStartLowTimeOvd = 2;
        private const double SlotStartLowMaxTimeOvd = 4;

        /// <summary>
        /// A slot's low plus high time must reach SlotMinTime before the slot counts as finished.
        /// </summary>
        private const double SlotMinTimeStd = 45;
        private const double SlotMinTimeOvd = 6;

        private const double SlotMaxTimeStd = 120;
        private const double SlotMaxTimeOvd = 16;

        private const double SlotDiscriminationTimeStd = 15;
        private const double SlotDiscriminationTimeOvd = 1.5;

        /// <summary>
        /// Edges are found by comparing these two levels; InterpretData sets line_state to false
        /// before the sample loop.
        /// </summary>
        private bool line_state = false;
        private bool last_line_state = true;
        /// <summary>
        /// Indexes into Data, with -1 meaning not yet set. FallingPosition and RisingPosition hold
        /// the latest edges, and the phase setter copies them into ResetPosition, PresencePosition
        /// and StartSlotPosition so each label starts at the right edge.
        /// </summary>
        private int SamplePosition = -1;
        private int FallingPosition = -1;
        private int RisingPosition = -1;
        private int ResetPosition = -1;
        private int PresencePosition = -1;
        private int StartSlotPosition = -1;
        /// <summary>
        /// Set on entering RECOVERY_PHASE and moved at every 8th slot; a completed value's closing
        /// item is placed here.
        /// </summary>
        private int EndSlotPosition = -1;
        private OneWirePhaseType one_wire_phase;
        /// <summary>
        /// InterpreterStage says what the next value is (command, family, serial, CRC, data),
        /// CurrentValue accumulates its bits, and InterpreterData keeps the command, family and
        /// serial so the CRC stage can check them.
        /// </summary>
        private InterpreterStageType InterpreterStage;
        private OneWireValueType CurrentValue;
        private OneWireInterpreterDataType InterpreterData;
        /// <summary>
        /// Restarted from the slot constants at the start of each InterpretData; the thresholds are
        /// read by GetData, GetSearchData and FormattedValue.
        /// </summary>
        private double AdaptSlotLowTimeStd;
        private double AdaptSlotLowTimeOvd;
        private double AdaptSlotThresholdStd;
        private double AdaptSlotThresholdOvd;
        private double AdaptSlotTimeStd;
        private double AdaptSlotTimeOvd;
        /// <summary>
        /// Active timing limits, copied from the Std or Ovd constants by SetSpeed.
        /// </summary>
        private double ResetToleratedMinTime;
        private double ResetMinTime;
        private double PresenceSamplingTime;
        private double PresenceMinTime;
        private double PresenceMaxTime;
        private double CheckPresenceMinStartTime;
        private double CheckPresenceMaxStartTime;
        private double CheckPresenceMaxTime;
        private double StartSlotMinTime;
        private double RecoveryTime;
        /// <summary>
        /// Length of the current or last low run and high run. Each counts from 0 at its edge, so a
        /// run of n samples reads n - 1 periods until the Temp values in InterpretData add the
        /// current sample back.
        /// </summary>
        private double LowTime;
        private double HighTime;
        /// <summary>
        /// Time added to LowTime or HighTime per sample; set by SetSpeed.
        /// </summary>
        private double SamplePeriod;
        /// <summary>
        /// Slots seen since the last reset; RESET_PHASE clears it and SLOT_PROCESS_PHASE counts
        /// each accepted slot.
        /// </summary>
        private int SlotCount;
        /// <summary>
        /// Low length of the most recent accepted slot, the input GetData and GetSearchData
        /// classify.
        /// </summary>
        private double SlotSampleValue;
        /// <summary>
        /// Mode in effect right now: it starts from OverdriveMode, but a reset length or an
        /// overdrive ROM command can change it during a capture.
        /// </summary>
        private bool CurrentOverdriveMode = false;


        /// <summary>
        /// Passes the channel count to the base class; timing setup waits for InterpretData.
        /// </summary>
        public InterpreterOneWire(int mxchns)
            : base(mxchns)
        {

        }

        /// <summary>
        /// One Wire overdrive mode is true
        /// </summary>
        public bool OverdriveMode { get; set; }

        /// <summary>
        /// Single bit slots are shown instead of decoded bytes
        /// </summary>
        public bool InterpretBitsMode { get; set; }


        /// <summary>
        /// Text pieces for FormattedValue, assigned at the start of InterpretData; before that they
        /// are null, which string concatenation treats as empty.
        /// </summary>
        private string FamilyPrefix { get; set; }
        private string SerialPrefix { get; set; }
        private string CrcOKPrefix { get; set; }
        private string CrcERRORPrefix { get; set; }
        private string CrcOKSuffix { get; set; }
        private string CrcERRORSuffix { get; set; }
        private string SkipRomSuffix { get; set; }
        private string SearchRomSuffix { get; set; }
        private string MatchRomSuffix { get; set; }
        private string ReadRomSuffix { get; set; }
        private string OvdSkipRomSuffix { get; set; }
        private string OvdMatchRomSuffix { get; set; }
        private string HexPrefix { get; set; }
        private string HexSuffix { get; set; }
        private string BinPrefix { get; set; }
        private string BinSuffix { get; set; }
        private string ErrorMessage { get; set; }


        /// <summary>
        /// Assigning the phase runs side effects on positions and decoder state, so the edge fields
        /// must already be updated when InterpretData enters a phase.
        /// </summary>
        private OneWirePhaseType OneWirePhase
        {
            get { return one_wire_phase; }
            set
            {
                int position;
                // The switch acts on the phase being entered, not on the one being left.
                OneWirePhaseType new_phase = value;
                switch (new_phase)
                {
                    case OneWirePhaseType.RESET_PHASE:
                        // A new reset starts at the latest falling edge; clearing SlotCount, the
                        // stage and bitcount drops any half-built value without an item, so the
                        // next slots decode as a ROM command.
                        ResetPosition = FallingPosition;
                        SlotCount = 0;
                        InterpreterStage = InterpreterStageType.GET_COMMAND_STAGE;
                        CurrentValue.bitcount = -1;
                        break;
                    case OneWirePhaseType.CHECK_PRESENSE_PHASE:
                        // Entered at the reset's rising edge, when LowTime is the reset length
                        // minus one sample, and moves the label start so it covers about the last
                        // ResetMinTime of the low: at 1 MHz a 600-sample reset gives LowTime 599,
                        // (599 - 480) / 1 = 119, so ResetPosition = FallingPosition + 119. A
                        // shorter low gives 0 or less and keeps the falling edge.
                        position = ((int)((LowTime - ResetMinTime) / SamplePeriod));
                        ResetPosition = (position > 0) ? (FallingPosition + position) : FallingPosition;
                        PresencePosition = RisingPosition;
                        break;
                    case OneWirePhaseType.PRESENSE_OK_PHASE:
                        // The presence label starts at the device's falling edge.
                        PresencePosition = FallingPosition;
                        break;
                    case OneWirePhaseType.SLOT_PROCESS_PHASE:
                        // A slot starts at its falling edge; SlotSampleValue is cleared until the
                        // rising edge supplies the low length.
                        StartSlotPosition = FallingPosition;
                        EndSlotPosition = -1;
                        SlotSampleValue = 0;
                        break;
                    case OneWirePhaseType.RECOVERY_PHASE:
                        // Set at the slot's rising edge, so a value that ends off a byte boundary
                        // still has an end position.
                        EndSlotPosition = SamplePosition;
                        break;
                }
                one_wire_phase = value;
            }
        }


        /// <summary>
        /// Starts a value of bitsize bits whose label begins at position; bitcount 0 marks it
        /// active, while -1 elsewhere means no value is in progress. value is zeroed because both
        /// decoders OR bits into it.
        /// </summary>
        private void InitValueInterpreter(byte bitsize, int position)
        {
            CurrentValue.bitsample = new double[bitsize];
            CurrentValue.bitcount = 0;
            CurrentValue.bitsize = bitsize;
            CurrentValue.position = position;
            CurrentValue.value = 0;
            CurrentValue.searchcount = 0;
            CurrentValue.searcherror = false;
        }


        /// <summary>
        /// Stores one slot's low length and, once bitsize slots have arrived, turns them into a
        /// value LSB first, where a low at or below the threshold is a 1: with threshold 21, lows
        /// of 6, 60, 6, 6, 60, 60, 60, 60 give bits 1,0,1,1,0,0,0,0 and 0x0D. Returns true only on
        /// the completing slot, then sets bitcount to -1; with no active value it ignores the
        /// sample and returns false.
        /// </summary>
        private bool GetData(double SlotSampleValue)
        {
            if (CurrentValue.bitcount >= 0)
            {
                CurrentValue.bitsample[CurrentValue.bitcount] = SlotSampleValue;
                // The pre-increment makes the call that fills the last place trigger the decode:
                // with bitsize 8 that is the eighth call.
                if (++CurrentValue.bitcount >= CurrentValue.bitsize)
                {
                    // The threshold is taken when the value completes, from the mode in effect at
                    // that moment.
                    double SlotThreshold = CurrentOverdriveMode ? AdaptSlotThresholdOvd : AdaptSlotThresholdStd;
                    CurrentValue.value = 0;
                    for (int i = 0; i < CurrentValue.bitsize; i++)
                    {
                        if (CurrentValue.bitsample[i] <= SlotThreshold)
                        {
                            // The 64-bit shift lets the 48-bit serial number fit; an int shift
                            // would wrap its count at 32.
                            CurrentValue.value |= ((Int64)(1) << i);
                        }
                    }
                    CurrentValue.bitcount = -1;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Decodes Search ROM traffic, where each ROM bit takes three slots: the bit, its
        /// complement, then the bit the master writes. The slots must read x, not x, x, and then x
        /// is stored at bitcount: short, long, short gives 1 and long, short, long gives 0. Equal
        /// first slots, or a third slot unlike the first, set searcherror and end the value early,
        /// so callers check searcherror whenever it returns true.
        /// </summary>
        private bool GetSearchData(double SlotSampleValue)
        {
            bool slotstate;

            if (CurrentValue.bitcount >= 0)
            {
                double SlotThreshold = CurrentOverdriveMode ? AdaptSlotThresholdOvd : AdaptSlotThresholdStd;
                slotstate = (SlotSampleValue <= SlotThreshold) ? true : false;
                switch (CurrentValue.searchcount)
                {
                    case 0:
                        CurrentValue.bitvalue = slotstate;
                        CurrentValue.searchcount++;
                        break;
                    case 1:
                        if (CurrentValue.bitvalue != slotstate)
                        {
                            CurrentValue.searchcount++;
                        }
                        else
                        {
                            CurrentValue.searcherror = true;
                            CurrentValue.bitcount = -1;
                            return true;
                        }
                        break;
                    case 2:
                        if (CurrentValue.bitvalue == slotstate)
                        {
                            CurrentValue.searchcount = 0;
                            if (slotstate)
                            {
                                // A bit is placed only after the third slot confirms it, so
                                // bitcount advances once per three slots.
                                CurrentValue.value |= ((Int64)(1) << CurrentValue.bitcount);
                            }
                            if (++CurrentValue.bitcount >= CurrentValue.bitsize)
                            {
                                // As in GetData, bitcount -1 makes the next stage start a fresh
                                // value.
                                CurrentValue.bitcount = -1;
                                return true;
                            }
                        }
                        else
                        {
                            CurrentValue.searcherror = true;
                            CurrentValue.bitcount = -1;
                            return true;
                        }
                        break;
                }
            }

            return false;
        }


        /// <summary>
        /// Computes the 1-Wire CRC-8 over the family byte and then the 48 serial bits, each LSB
        /// first, starting from 0. Each step XORs the CRC's low bit with the next input bit, shifts
        /// right, and on a 1 XORs in 0x8C, the reflected form of x^8 + x^5 + x^4 + 1: with crc 0
        /// and input bit 1 the result is 0x8C. The received CRC is not fed in; the caller compares
        /// against it.
        /// </summary>
        private Byte CalculateCRC(Byte family, Int64 serialnumber)
        {
            Byte short_crc = 0;
            bool short_crc_bit;

            for (int i = 0; i < 8; i++)
            {
                short_crc_bit = (((short_crc ^ family) & 0x01) != 0x00);
                short_crc >>= 1;
                if (short_crc_bit)
                {
                    short_crc ^= 0x8C;
                }
                family >>= 1;
            }

            for (int i = 0; i < 48; i++)
            {
                // The cast keeps the low byte; only its bit 0 is used, and the shift at the end of
                // each pass brings the next serial bit down.
                short_crc_bit = (((short_crc ^ (Byte)serialnumber) & 0x01) != 0x00);
                short_crc >>= 1;
                if (short_crc_bit)
                {
                    short_crc ^= 0x8C;
                }
                serialnumber >>= 1;
            }
            return short_crc;
        }

        /// <summary>
        /// Set timing constants according to Samplerate and overdrive mode
        /// </summary>
        /// <param name="msr">Current measure under interpretation</param>
        private bool SetSpeed(Infrastructure.Calculations.Measure msr, bool ovd)
        {
            // CurrentOverdriveMode is switched before the rate check, so after a false return it
            // already names the requested mode while every timing field keeps its old value.
            CurrentOverdriveMode = ovd;
            if (CurrentOverdriveMode)
            {
                if (msr.SamplingRate < 2000000)  // OneWire minimum sampling rate =2MHz
                {
                    return false;
                }
                ResetToleratedMinTime = ResetToleratedMinTimeOvd;
                ResetMinTime = ResetMinTimeOvd;
                PresenceMinTime = PresenceMinTimeOvd;
                PresenceMaxTime = PresenceMaxTimeOvd;
                CheckPresenceMinStartTime = CheckPresenceMinStartTimeOvd;
                CheckPresenceMaxStartTime = CheckPresenceMaxStartTimeOvd;
                PresenceSamplingTime = PresenceSamplingTimeOvd;
                CheckPresenceMaxTime = CheckPresenceMaxTimeOvd;
                StartSlotMinTime = SlotStartLowMinTimeOvd;
                RecoveryTime = RecoveryTimeOvd;
            }
            else
            {
                if (msr.SamplingRate < 500000) // OneWire minimum sampling rate =500kHz
                {
                    return false;
                }
                ResetToleratedMinTime = ResetToleratedMinTimeStd;
                ResetMinTime = ResetMinTimeStd;
                PresenceMinTime = PresenceMinTimeStd;
                PresenceMaxTime = PresenceMaxTimeStd;
                CheckPresenceMinStartTime = CheckPresenceMinStartTimeStd;
                CheckPresenceMaxStartTime = CheckPresenceMaxStartTimeStd;
                PresenceSamplingTime = PresenceSamplingTimeStd;
                CheckPresenceMaxTime = CheckPresenceMaxTimeStd;
                StartSlotMinTime = SlotStartLowMinTimeStd;
                RecoveryTime = RecoveryTimeStd;
            }
            // Shared by both modes, so only the limits differ between them: at 1 MHz one sample is
            // 1, at 500 kHz it is 2.
            SamplePeriod = 1000000 / msr.SamplingRate;
            return true;
        }

        /// <summary>
        /// Stores defaults for this pin: standard speed, byte decoding, and a one-element
        /// ChannelInterpreterArray holding 0.
        /// </summary>
        public override void SetDefaults(Infrastructure.OptionBag bag, int pin)
        {
            base.SetDefaults(bag, pin);
            int[] channelinterpreters = new int[1];
            bag.SetOption(OptionNameVersion("OWOverdriveMode"), pin, 0);
            bag.SetOption(OptionNameVersion("OWInterpretBitsMode"), pin, 0);
            channelinterpreters[0] = 0;
            bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, channelinterpreters);
        }

        public override void ReadOptions(Infrastructure.OptionBag bag, int pin)
        {
            base.ReadOptions(bag, pin);
            // Any nonzero stored value turns an option on.
            OverdriveMode = (bag.IntOption(OptionNameVersion("OWOverdriveMode"), pin) != 0) ? true : false;
            InterpretBitsMode = (bag.IntOption(OptionNameVersion("OWInterpretBitsMode"), pin) != 0) ? true : false;
        }

        public override void WriteOptions(Infrastructure.OptionBag bag, int pin)
        {
            base.WriteOptions(bag, pin);
            // Written as 1 or 0, the form ReadOptions reads back.
            bag.SetOption(OptionNameVersion("OWOverdriveMode"), pin, OverdriveMode ? 1 : 0);
            bag.SetOption(OptionNameVersion("OWInterpretBitsMode"), pin, InterpretBitsMode ? 1 : 0);
        }


        public override Infrastructure.InterpreterType GetInterpreterType()
        {
            return Infrastructure.InterpreterType.itOneWire;
        }


        /// <summary>
        /// The view model is created while the static CurrentCoordinator holds crd, and the static
        /// is cleared before the dialog runs, so it is set only during construction; the dialog's
        /// result is returned as is.
        /// </summary>
        public override int RunConfiguration(Infrastructure.Base.ViewModelCoordinatorBase crd, int itemnumber,object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            Infrastructure.Base.ViewModelBase.CurrentCoordinator = crd;
            Device.ViewModels.InterpreterOneWireViewModel ss = new Device.ViewModels.InterpreterOneWireViewModel();
            Infrastructure.Base.ViewModelBase.CurrentCoordinator = null;
            return ss.RunDialog(this, itemnumber,DigitalChannelList,ilist,inactiveilist,dchannel);
        }

        /// <summary>
        /// Decodes samples begin to end of the first channel in ChannelList through
        /// AddInterpreterItem, ending every path with RaiseDataInterpreted. With no channel it only
        /// raises the event; if the starting mode's rate check fails it adds one error item at
        /// begin and decodes nothing.
        /// </summary>
        public override void InterpretData(int[] Data, int begin, int end, Infrastructure.Calculations.Measure msr)
        {
            // Label text is set on every call, before any item is formatted.
            HexPrefix = "0x";
            HexSuffix = "";
            BinPrefix = "";
            BinSuffix = "b";
            FamilyPrefix = "FAMILY=";
            SerialPrefix = "SERIAL=";
            SkipRomSuffix = ":<SKIP ROM>";
            ReadRomSuffix = ":<READ ROM>";
            SearchRomSuffix = ":<SEARCH ROM>";
            MatchRomSuffix = ":<MATCH ROM>";
            OvdMatchRomSuffix = ":<OVD MATCH ROM>";
            OvdSkipRomSuffix = ":<OVD SKIP ROM>";
            CrcOKPrefix = "CRC=";
            CrcERRORPrefix = "!CRC=";
            CrcOKSuffix = "(OK)";
            CrcERRORSuffix = "(ERROR)";
            ErrorMessage = "!ERROR";

            base.InterpretData(Data, begin, end, msr);

            if (ChannelList.Count < 1)
            {
                RaiseDataInterpreted();
                return;
            }

            // Each Data word holds one bit per channel; only the first listed channel is decoded.
            int chmask = (1 << (byte)ChannelList[0]);

            SamplePosition = begin;
            // The user's OverdriveMode picks the starting timings; later resets and commands may
            // switch them.
            if (!SetSpeed(msr, OverdriveMode))
            {
                OneWireInterpreterPayloadType oinit;
                oinit.control = OverdriveMode ? OneWirePayloadControlType.ERROR_OVD_SAMPLING_RATE : OneWirePayloadControlType.ERROR_STD_SAMPLING_RATE;
                oinit.value = 0;
                AddInterpreterItem(SamplePosition, oinit);
                RaiseDataInterpreted();
                return;
            }

            // Slot thresholds restart from their constants for each capture: 15 + 6 = 21 standard
            // and 1.5 + 2 = 3.5 overdrive.
            AdaptSlotLowTimeStd = SlotStartLowTimeStd;
            AdaptSlotLowTimeOvd = SlotStartLowTimeOvd;
            AdaptSlotThresholdStd = SlotDiscriminationTimeStd + SlotStartLowTimeStd;
            AdaptSlotThresholdOvd = (SlotDiscriminationTimeOvd + SlotStartLowTimeOvd);
            AdaptSlotTimeStd = SlotMinTimeStd;
            AdaptSlotTimeOvd = SlotMinTimeOvd;

            // With line_state false, a capture that opens high registers a rising edge at begin,
            // and one that opens low is measured as a low that began at begin.
            line_state = false;

            // Payload-less item at begin, matched by the one added at end after the loop.
            AddInterpreterItem(SamplePosition);            

            LowTime = 0;
            HighTime = 0;

            // Both edges start at begin so the RESET_PHASE setter and a leading low have valid
            // positions.
            FallingPosition = begin;
            RisingPosition = begin;
            // Entering RESET_PHASE through the setter also clears SlotCount, the stage and any
            // value in progress.
            OneWirePhase = OneWirePhaseType.RESET_PHASE;
            OneWireInterpreterPayloadType oipayload;
            // The loop runs one sample past the data: at end the line is forced high, so a low
            // still open there is closed by a rising edge and measured.
            for (; SamplePosition <= end; SamplePosition++)
            {
                last_line_state = line_state;
                line_state = (SamplePosition < end) ? (Data[SamplePosition] & chmask) != 0 : true;

                oipayload.value = 0;

                if (line_state == false)
                {
                    // TempHighTime is the full length of the high run that ended at this low;
                    // HighTime is not touched while low, so it holds that value through the whole
                    // low.
                    double TempHighTime = HighTime + SamplePeriod;
                    if (last_line_state == true)
                    {
                        FallingPosition = SamplePosition;
                        LowTime = 0;
                    }
                    else
                    {
                        LowTime += SamplePeriod;
                    }

                    switch (OneWirePhase)
                    {
                        // Any low while idle may be a reset; it is judged at its rising edge.
                        case OneWirePhaseType.IDLE_PHASE:
                            OneWirePhase = OneWirePhaseType.RESET_PHASE;
                            break;
                        case OneWirePhaseType.CHECK_PRESENSE_PHASE:
                            // The gap between the reset's rising edge and this low must fit the
                            // presence start window, or this low is taken as a new reset: in
                            // standard mode a gap of 30 passes and one of 70 does not.
                            if ((TempHighTime < CheckPresenceMinStartTime) || (TempHighTime > CheckPresenceMaxStartTime))
                            {
                                OneWirePhase = OneWirePhaseType.RESET_PHASE;
                                break;
                            }
                            // A low held for PresenceSamplingTime, 30 standard or 4 overdrive,
                            // counts as a device answer.
                            if (LowTime >= PresenceSamplingTime)
                            {
                                OneWirePhase = OneWirePhaseType.PRESENSE_OK_PHASE;
                            }
                            break;
                        case OneWirePhaseType.PRESENSE_OK_PHASE:
                            // A presence low that outlasts ResetToleratedMinTime is re-read as a
                            // reset starting at its falling edge.
                            if (LowTime > ResetToleratedMinTime)
                            {
                                OneWirePhase = OneWirePhaseType.RESET_PHASE;
                            }
                            break;
                        case OneWirePhaseType.SLOT_WAIT_PHASE:
                            // The first low after recovery starts the next slot.
                            OneWirePhase = OneWirePhaseType.SLOT_PROCESS_PHASE;
                            break;
                        case OneWirePhaseType.SLOT_PROCESS_PHASE:
                            // A slot low reaching ResetMinTime, 480 standard or 48 overdrive, is a
                            // reset instead.
                            if (LowTime >= ResetMinTime)
                            {
                                OneWirePhase = OneWirePhaseType.RESET_PHASE;
                            }
                            break;
                    }
                }
                else
                {
                    if (last_line_state == false)
                    {
                        RisingPosition = SamplePosition;
                        HighTime = 0;
                    }
                    else
                    {
                        HighTime += SamplePeriod;
                    }

                    // TempLowTime is the full length of the low that just ended, 480 for 480 low
                    // samples at 1 MHz; TempSlotTime adds the high time so far, giving the slot
                    // length.
                    double TempLowTime = LowTime + SamplePeriod;
                    double TempSlotTime = TempLowTime + HighTime;

                    switch (OneWirePhase)
                    {
                        case OneWirePhaseType.RESET_PHASE:
                            // The reset is judged at its rising edge and lows under 48 are never
                            // resets. In standard mode a low of 48 to 80 switches to overdrive
                            // timings; in overdrive a low of at least 240 switches back; the low
                            // is then checked against the mode now in effect.
                            if (TempLowTime < ResetToleratedMinTimeOvd)
                            {
                                OneWirePhase = OneWirePhaseType.IDLE_PHASE;
                                break;
                            }
                            if (!CurrentOverdriveMode)
                            {
                                if ((TempLowTime >= ResetToleratedMinTimeOvd) && (TempLowTime <= ResetMaxTimeOvd))
                                {
                                    if (!SetSpeed(msr, true))
                                    {
                                        oipayload.control = OneWirePayloadControlType.ERROR_OVD_SAMPLING_RATE;
                                        oipayload.value = 0;
                                        AddInterpreterItem(SamplePosition, oipayload);
                                        RaiseDataInterpreted();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                if (TempLowTime >= ResetToleratedMinTimeStd)
                                {
                                    if (!SetSpeed(msr, false))
                                    {
                                        oipayload.control = OneWirePayloadControlType.ERROR_STD_SAMPLING_RATE;
                                        oipayload.value = 0;
                                        AddInterpreterItem(SamplePosition, oipayload);
                                        RaiseDataInterpreted();
                                        return;
                                    }
                                }
                            }
                            // In standard mode, 60 switches to overdrive and is labelled an
                            // overdrive reset, 100 goes idle because it is under 240, 300 is a
                            // short reset and 500 a full reset; in overdrive, 100 is labelled an
                            // overdrive reset.
                            if (TempLowTime < ResetToleratedMinTime)
                            {
                                OneWirePhase = OneWirePhaseType.IDLE_PHASE;
                            }
                            else if (TempLowTime >= ResetMinTimeOvd)
                            {
                                OneWirePhase = OneWirePhaseType.CHECK_PRESENSE_PHASE;
                                if (CurrentOverdriveMode)
                                {
                                    oipayload.control = OneWirePayloadControlType.OVD_RESET_PREFIX;
                                }
                                else
                                {
                                    oipayload.control = (TempLowTime >= ResetMinTimeStd) ? OneWirePayloadControlType.RESET_PREFIX : OneWirePayloadControlType.RESET_TOO_SHORT_PREFIX;
                                }
                                // The reset label starts at ResetPosition, moved by the phase
                                // setter, and closes at the rising edge, where presence timing
                                // starts.
                                AddInterpreterItem(ResetPosition, oipayload);
                                AddInterpreterItem(RisingPosition);
                                PresencePosition = RisingPosition;
                            }
                            else
                            {
                                OneWirePhase = OneWirePhaseType.IDLE_PHASE;
                            }
                            break;
                        case OneWirePhaseType.CHECK_PRESENSE_PHASE:
                            // No presence low arrived within CheckPresenceMaxTime of the last
                            // rising edge, 300 standard or 30 overdrive, so the gap is labelled as
                            // no answer and decoding waits for the next reset.
                            if (HighTime >= CheckPresenceMaxTime)
                            {
                                oipayload.control = OneWirePayloadControlType.NO_PRESENCE_PREFIX;
                                AddInterpreterItem(PresencePosition, oipayload);
                                AddInterpreterItem(SamplePosition);
                                OneWirePhase = OneWirePhaseType.IDLE_PHASE;
                            }
                            break;
                        case OneWirePhaseType.PRESENSE_OK_PHASE:
                            // The presence low is judged at its rising edge: in standard mode 45
                            // is too short and 100 is a good answer. Only a usable answer moves on
                            // to RECOVERY_PHASE and the slots after it; a too-short one returns to
                            // idle.
                            if (TempLowTime < PresenceMinTime)
                            {
                                oipayload.control = OneWirePayloadControlType.ERROR_PRESENCE_TOO_SHORT;
                                AddInterpreterItem(PresencePosition, oipayload);
                                AddInterpreterItem(SamplePosition);
                                OneWirePhase = OneWirePhaseType.IDLE_PHASE;
                            }
                            else
                            {
                                oipayload.control = (TempLowTime > PresenceMaxTime) ? OneWirePayloadControlType.PRESENCE_TOO_LONG_PREFIX : OneWirePayloadControlType.PRESENCE_PREFIX;
                                AddInterpreterItem(PresencePosition, oipayload);
                                AddInterpreterItem(RisingPosition);
                                OneWirePhase = OneWirePhaseType.RECOVERY_PHASE;
                            }
                            break;
                        case OneWirePhaseType.RECOVERY_PHASE:
                            // A slot ends once low plus high time reaches SlotMinTime, 45 standard
                            // or 6 overdrive, with the line high for RecoveryTime. A low arriving
                            // earlier starts no slot; its length replaces the low part of this
                            // sum.
                            if (TempSlotTime >= (CurrentOverdriveMode ? SlotMinTimeOvd : SlotMinTimeStd))
                            {
                                if (HighTime >= RecoveryTime)
                                {
                                    OneWirePhase = OneWirePhaseType.SLOT_WAIT_PHASE;
                                    // SlotCount is 0 right after a presence pulse, so that
                                    // recovery is not decoded as a bit.
                                    if (SlotCount > 0)
                                    {
                                        // Every 8th slot is a byte boundary, and EndSlotPosition
                                        // moves here so labels close after the byte's last slot.
                                        // Command, family and serial of 8, 8 and 48 bits, or 24,
                                        // 24 and 144 slots in Search ROM, all finish on such a
                                        // boundary.
                                        if ((SlotCount & 7) == 0)
                                        {
                                            if (CurrentOverdriveMode)
                                            {
                                                AdaptSlotTimeOvd = TempLowTime;
                                            }
                                            else
                                            {
                                                AdaptSlotTimeStd = TempLowTime;
                                            }
                                            EndSlotPosition = SamplePosition;
                                            if (InterpretBitsMode)
                                                AddInterpreterItem(EndSlotPosition);
                                        }
                                        // In byte mode the slot's low length goes to the value the
                                        // current stage is building; the stage advances only once
                                        // that value is complete.
                                        if (!InterpretBitsMode)
                                        {
                                            switch (InterpreterStage)
                                            {
                                                case InterpreterStageType.GET_COMMAND_STAGE:
                                                    // A value starts on the first slot of its stage, its
                                                    // label at that slot's falling edge.
                                                    if (CurrentValue.bitcount < 0)
                                                    {
                                                        InitValueInterpreter(8, StartSlotPosition);
                                                    }
                                                    if (GetData(SlotSampleValue))
                                                    {
                                                        InterpreterData.MasterCommand = (InterpreterMasterCommandType)CurrentValue.value;
                                                        oipayload.value = (byte)InterpreterData.MasterCommand;
                                                        // ROM commands that carry an address go on to
                                                        // family, serial and CRC, while skip, resume and
                                                        // unknown commands go straight to data bytes.
                                                        switch (InterpreterData.MasterCommand)
                                                        {
                                                            case InterpreterMasterCommandType.MASTER_SEARCH_ROM:
                                                                oipayload.control = OneWirePayloadControlType.SEARCH_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_FAMILY_STAGE;
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_READ_ROM:
                                                                oipayload.control = OneWirePayloadControlType.READ_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_FAMILY_STAGE;
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_MATCH_ROM:
                                                                oipayload.control = OneWirePayloadControlType.MATCH_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_FAMILY_STAGE;
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_SKIP_ROM:
                                                                oipayload.control = OneWirePayloadControlType.SKIP_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_RESUME:
                                                                oipayload.control = OneWirePayloadControlType.RESUME_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_OVD_MATCH_ROM:
                                                                oipayload.control = OneWirePayloadControlType.OVD_MATCH_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_FAMILY_STAGE;
                                                                // Overdrive commands switch timings for the
                                                                // following slots; if the rate is too low for
                                                                // overdrive, the command label is still added before
                                                                // the error and decoding stops.
                                                                if (!SetSpeed(msr, true))
                                                                {
                                                                    AddInterpreterItem(CurrentValue.position, oipayload);
                                                                    AddInterpreterItem(EndSlotPosition);
                                                                    oipayload.control = OneWirePayloadControlType.ERROR_OVD_SAMPLING_RATE;
                                                                    oipayload.value = 0;
                                                                    AddInterpreterItem(SamplePosition, oipayload);
                                                                    RaiseDataInterpreted();
                                                                    return;
                                                                }
                                                                break;
                                                            case InterpreterMasterCommandType.MASTER_OVD_SKIP_ROM:
                                                                oipayload.control = OneWirePayloadControlType.OVD_SKIP_ROM_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                                if (!SetSpeed(msr, true))
                                                                {
                                                                    AddInterpreterItem(CurrentValue.position, oipayload);
                                                                    AddInterpreterItem(EndSlotPosition);
                                                                    oipayload.control = OneWirePayloadControlType.ERROR_OVD_SAMPLING_RATE;
                                                                    oipayload.value = 0;
                                                                    AddInterpreterItem(SamplePosition, oipayload);
                                                                    RaiseDataInterpreted();
                                                                    return;
                                                                }
                                                                break;
                                                            default:
                                                                oipayload.control = OneWirePayloadControlType.UNKNOWN_COMMAND_PREFIX;
                                                                InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                                break;
                                                        }
                                                        // Each completed value gets a label at its first
                                                        // slot and a closing item at EndSlotPosition.
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                    }
                                                    break;
                                                case InterpreterStageType.GET_FAMILY_STAGE:
                                                    if (CurrentValue.bitcount < 0)
                                                    {
                                                        InitValueInterpreter(8, StartSlotPosition);
                                                    }
                                                    // Only the four commands that lead to this stage are
                                                    // handled; continue skips to the next sample while
                                                    // the value is pending, which has the same effect as
                                                    // leaving the switch since nothing follows it in the
                                                    // loop body.
                                                    bool gotbits = false;
                                                    switch (InterpreterData.MasterCommand)
                                                    {
                                                        case InterpreterMasterCommandType.MASTER_READ_ROM:
                                                        case InterpreterMasterCommandType.MASTER_MATCH_ROM:
                                                        case InterpreterMasterCommandType.MASTER_OVD_MATCH_ROM:
                                                            gotbits = GetData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                        case InterpreterMasterCommandType.MASTER_SEARCH_ROM:
                                                            gotbits = GetSearchData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                    }
                                                    // The error branch is taken when a Search ROM triple
                                                    // did not read x, not x, x; the partial value is
                                                    // shown as an error and decoding falls back to plain
                                                    // data bytes.
                                                    if (gotbits && !CurrentValue.searcherror)
                                                    {
                                                        InterpreterData.family = (byte)CurrentValue.value;
                                                        oipayload.value = InterpreterData.family;
                                                        oipayload.control = OneWirePayloadControlType.FAMILY_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.GET_SERIAL_STAGE;
                                                    }
                                                    else
                                                    {
                                                        oipayload.value = (byte)CurrentValue.value;
                                                        oipayload.control = OneWirePayloadControlType.ERROR_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                    }
                                                    break;
                                                case InterpreterStageType.GET_SERIAL_STAGE:
                                                    if (CurrentValue.bitcount < 0)
                                                    {
                                                        // The serial number is 48 bits, so it completes
                                                        // after 48 slots, or 144 in Search ROM.
                                                        InitValueInterpreter(48, StartSlotPosition);
                                                    }
                                                    gotbits = false;
                                                    switch (InterpreterData.MasterCommand)
                                                    {
                                                        case InterpreterMasterCommandType.MASTER_READ_ROM:
                                                        case InterpreterMasterCommandType.MASTER_MATCH_ROM:
                                                        case InterpreterMasterCommandType.MASTER_OVD_MATCH_ROM:
                                                            gotbits = GetData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                        case InterpreterMasterCommandType.MASTER_SEARCH_ROM:
                                                            gotbits = GetSearchData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                    }
                                                    if (gotbits && !CurrentValue.searcherror)
                                                    {
                                                        // Kept whole for the CRC check; the payload carries
                                                        // all 48 bits, shown with 12 hex digits.
                                                        InterpreterData.serialnumber = CurrentValue.value;
                                                        oipayload.value = InterpreterData.serialnumber;
                                                        oipayload.control = OneWirePayloadControlType.SERIAL_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.CHECK_CRC_STAGE;
                                                    }
                                                    else
                                                    {
                                                        oipayload.value = (byte)CurrentValue.value;
                                                        oipayload.control = OneWirePayloadControlType.ERROR_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                    }
                                                    break;
                                                case InterpreterStageType.CHECK_CRC_STAGE:
                                                    if (CurrentValue.bitcount < 0)
                                                    {
                                                        InitValueInterpreter(8, StartSlotPosition);
                                                    }
                                                    gotbits = false;
                                                    switch (InterpreterData.MasterCommand)
                                                    {
                                                        case InterpreterMasterCommandType.MASTER_READ_ROM:
                                                        case InterpreterMasterCommandType.MASTER_MATCH_ROM:
                                                        case InterpreterMasterCommandType.MASTER_OVD_MATCH_ROM:
                                                            gotbits = GetData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                        case InterpreterMasterCommandType.MASTER_SEARCH_ROM:
                                                            gotbits = GetSearchData(SlotSampleValue);
                                                            if (!gotbits)
                                                            {
                                                                continue;
                                                            }
                                                            break;
                                                    }
                                                    if (gotbits && !CurrentValue.searcherror)
                                                    {
                                                        // The received CRC byte is compared with the CRC
                                                        // computed from the family and serial decoded
                                                        // earlier; after either result decoding moves on to
                                                        // data bytes.
                                                        InterpreterData.crc = (byte)CurrentValue.value;
                                                        oipayload.value = InterpreterData.crc;
                                                        Byte crcresult = CalculateCRC(InterpreterData.family, InterpreterData.serialnumber);
                                                        oipayload.control = (crcresult == InterpreterData.crc) ? OneWirePayloadControlType.CRC_OK_PREFIX : OneWirePayloadControlType.CRC_ERROR_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                    }
                                                    else
                                                    {
                                                        oipayload.value = (byte)CurrentValue.value;
                                                        oipayload.control = OneWirePayloadControlType.ERROR_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                        InterpreterStage = InterpreterStageType.GET_DATA_STAGE;
                                                    }
                                                    break;
                                                case InterpreterStageType.GET_DATA_STAGE:
                                                    // Data bytes repeat until the next reset, each
                                                    // labelled with NO_PREFIX.
                                                    if (CurrentValue.bitcount < 0)
                                                    {
                                                        InitValueInterpreter(8, StartSlotPosition);
                                                    }
                                                    if (GetData(SlotSampleValue))
                                                    {
                                                        oipayload.value = (byte)CurrentValue.value;
                                                        oipayload.control = OneWirePayloadControlType.NO_PREFIX;
                                                        AddInterpreterItem(CurrentValue.position, oipayload);
                                                        AddInterpreterItem(EndSlotPosition);
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case OneWirePhaseType.SLOT_PROCESS_PHASE:
                            // A low shorter than StartSlotMinTime, 1 standard or 0.9 overdrive, is
                            // a glitch: the slot is dropped and the next low starts a fresh one.
                            if (TempLowTime < StartSlotMinTime)
                            {
                                OneWirePhase = OneWirePhaseType.SLOT_WAIT_PHASE;
                                StartSlotPosition = -1;
                                break;
                            }
                            else
                            {
                                // AdaptSlotLowTime keeps the smallest low seen, starting from 6
                                // standard or 2 overdrive, and lows above the threshold are
                                // averaged into AdaptSlotTime: from 45, a low of 61 gives (61 +
                                // 45) / 2 = 53. The threshold is reset to the same constant sum,
                                // so it stays 21 standard and 3.5 overdrive.
                                SlotSampleValue = TempLowTime;
                                if (CurrentOverdriveMode)
                                {
                                    if (AdaptSlotLowTimeOvd > SlotSampleValue)
                                    {
                                        AdaptSlotLowTimeOvd = SlotSampleValue;
                                        AdaptSlotThresholdOvd = SlotStartLowTimeOvd + SlotDiscriminationTimeOvd;
                                    }
                                    if (SlotSampleValue > AdaptSlotThresholdOvd)
                                    {
                                        AdaptSlotTimeOvd = (SlotSampleValue + AdaptSlotTimeOvd) / 2;
                                    }
                                }
                                else
                                {
                                    if (AdaptSlotLowTimeStd > SlotSampleValue)
                                    {
                                        AdaptSlotLowTimeStd = SlotSampleValue;
                                        AdaptSlotThresholdStd = SlotStartLowTimeStd + SlotDiscriminationTimeStd;
                                    }
                                    if (SlotSampleValue > AdaptSlotThresholdStd)
                                    {
                                        AdaptSlotTimeStd = (SlotSampleValue + AdaptSlotTimeStd) / 2;
                                    }
                                }
                                OneWirePhase = OneWirePhaseType.RECOVERY_PHASE;

                                // Counted after the phase change; the SlotCount > 0 check in
                                // RECOVERY_PHASE sees the updated count.
                                SlotCount++;

                            // In bits mode each slot is labelled at its falling edge with its low
                            // length times 256, so a low of 6.5 is stored as 1664 and classified
                            // later by FormattedValue.
                            if (InterpretBitsMode)
                            {
                                oipayload.control = CurrentOverdriveMode ? OneWirePayloadControlType.BIT_OVD_PREFIX:OneWirePayloadControlType.BIT_STD_PREFIX;
                                oipayload.value = (long)(256.0 * SlotSampleValue);
                                AddInterpreterItem(StartSlotPosition, oipayload);
                            }

                            break;
                            }
                    }
                }
            }

            // A value still in progress at the end of the range is shown as incomplete at its
            // start; values cut off by a reset were already dropped by the RESET_PHASE setter.
            if (!InterpretBitsMode && (CurrentValue.bitcount >= 0))
            {
                oipayload.value = (byte)CurrentValue.value;
                oipayload.control = OneWirePayloadControlType.ERROR_INCOMPLETE_DATA;
                AddInterpreterItem(CurrentValue.position, oipayload);
            }

            // Closing payload-less item at end, then RaiseDataInterpreted.
            AddInterpreterItem(end);
            RaiseDataInterpreted();
        }

        /// <summary>
        /// Bit, error, reset and presence controls return fixed text; the others pick a prefix and
        /// suffix and then format the value by the base-class Format setting, so a family of 0x1A
        /// reads FAMILY=0x1A in HEX and FAMILY=26 in DEC.
        /// </summary>
        protected override string FormattedValue(OneWireInterpreterPayloadType payload)
        {
            string prefix = "";
            string suffix = "";
            string hexformat = "{0:X2}";

            switch (payload.control)
            {
                case OneWirePayloadControlType.BIT_STD_PREFIX:
                    // Both sides are scaled by 256: 1664 (a low of 6.5) is at most 5376 (21 times
                    // 256), so it reads 1. The threshold is read at format time, from the last
                    // InterpretData call.
                    return (payload.value <= (256 * AdaptSlotThresholdStd)) ? "1" : "0";
                case OneWirePayloadControlType.BIT_OVD_PREFIX:
                    return (payload.value <= (256 * AdaptSlotThresholdOvd)) ? "1" : "0";
                case OneWirePayloadControlType.ERROR_PREFIX:
                    return ErrorMessage;
                case OneWirePayloadControlType.ERROR_INCOMPLETE_DATA:
                    return @"!<ERROR> : INCOMPLETE DATA";
                case OneWirePayloadControlType.ERROR_OVD_SAMPLING_RATE:
                    return @"!<ERROR> : SAMPLING RATE MUST BE AT LEAST 2 MHz FOR 1-WIRE OVERDRIVE MODE";
                case OneWirePayloadControlType.ERROR_STD_SAMPLING_RATE:
                    return @"!<ERROR> : SAMPLING RATE MUST BE AT LEAST 500 KHz FOR 1-WIRE STANDARD MODE";
                case OneWirePayloadControlType.RESET_PREFIX:
                    return "<RESET>";
                case OneWirePayloadControlType.OVD_RESET_PREFIX:
                    return "<RESET OVD>";
                case OneWirePayloadControlType.RESET_TOO_SHORT_PREFIX:
                    return "?<RESET>";
                case OneWirePayloadControlType.PRESENCE_PREFIX:
                    return "<ACK>";
                case OneWirePayloadControlType.PRESENCE_TOO_LONG_PREFIX:
                    return "?<ACK)>";
                case OneWirePayloadControlType.NO_PRESENCE_PREFIX:
                    return "!<NACK>";
                case OneWirePayloadControlType.ERROR_PRESENCE_TOO_SHORT:
                    return "!<NACK()>";
                case OneWirePayloadControlType.FAMILY_PREFIX:
                    prefix = FamilyPrefix;
                    break;
                case OneWirePayloadControlType.SERIAL_PREFIX:
                    // 48 bits need 12 hex digits, so a serial of 0x12345AB reads
                    // SERIAL=0x0000012345AB.
                    hexformat = "{0:X12}";
                    prefix = SerialPrefix;
                    break;
                case OneWirePayloadControlType.CRC_OK_PREFIX:
                    prefix = CrcOKPrefix;
                    suffix = CrcOKSuffix;
                    break;
                case OneWirePayloadControlType.CRC_ERROR_PREFIX:
                    prefix = CrcERRORPrefix;
                    suffix = CrcERRORSuffix;
                    break;
                case OneWirePayloadControlType.SKIP_ROM_PREFIX:
                    suffix = SkipRomSuffix;
                    break;
                case OneWirePayloadControlType.READ_ROM_PREFIX:
                    suffix = ReadRomSuffix;
                    break;
                case OneWirePayloadControlType.MATCH_ROM_PREFIX:
                    suffix = MatchRomSuffix;
                    break;
                case OneWirePayloadControlType.SEARCH_ROM_PREFIX:
                    suffix = SearchRomSuffix;
                    break;
                case OneWirePayloadControlType.OVD_MATCH_ROM_PREFIX:
                    suffix = OvdMatchRomSuffix;
                    break;
                case OneWirePayloadControlType.OVD_SKIP_ROM_PREFIX:
                    suffix = OvdSkipRomSuffix;
                    break;
            }

            switch (Format)
            {
                case Infrastructure.InterpreterFormatType.HEX:
                    // The mask keeps the low 48 bits, enough for a serial; X2 sets only a minimum
                    // of two digits, so wider values still show in full.
                    return String.Format(prefix + HexPrefix + hexformat + HexSuffix + suffix, payload.value & 0xFFFFFFFFFFFF);
                case Infrastructure.InterpreterFormatType.BIN:
                    // Base 2 output has no leading zeros, so a byte of 5 reads 101b.
                    return prefix + BinPrefix + Convert.ToString(payload.value & 0xFFFFFFFFFFFF, 2) + BinSuffix + suffix;
                case Infrastructure.InterpreterFormatType.DEC:
                    return prefix + Convert.ToString(payload.value & 0xFFFFFFFFFFFF) + suffix;
                case Infrastructure.InterpreterFormatType.ASCII:
                    // Only a control equal to the enum's zero value is looked up in ASCII_table by
                    // its low byte; labelled values fall back to hex of their low byte with the
                    // label's prefix and suffix.
                    if (payload.control==0)
                    return ASCII_table[(byte)payload.value & 0xFF];
                    else
                    return String.Format(prefix + HexPrefix + "{0:X2}" + suffix, payload.value & 0xFF);
            }
            // Any other Format returns only the prefix.
            return prefix;
        }


    }
}
