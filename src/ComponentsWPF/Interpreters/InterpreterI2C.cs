/*
 * Decodes I2C traffic from packed samples, where one bit of each Int32 word is SDA and another is
 * SCL, into interpreter items such as S, Sr, P, addresses, commands, numbered data bytes, R/W and
 * ACK/NACK. InterpretData walks the samples once and keeps the previous and current line levels in
 * fields that the Check* helpers compare to find start, stop and clock edges. Within a
 * transaction, Get7BitAddressData or Get8BitData builds one byte at a time in DataElement, and
 * I2C_Stage moves from address to command to data as each byte completes. ShowPartialData flushes
 * a byte cut short by a stop or repeated start, and FormattedValue turns each stored payload into
 * display text.
 */
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using System;
using System.Windows;
using ComponentsWPF.Device.ViewModels;
using Infrastructure.Calculations;

namespace ComponentsWPF.Interpreters
{
    /// <summary>
    /// I2C Interpreter
    /// </summary>
    public class InterpreterI2C : InterpreterBase<I2CInterpreterPayloadType>
    {

        /// <summary>
        /// SCL level of the sample being processed; last_scl_state holds the level of the previous
        /// sample, and every edge or condition check compares the two.
        /// </summary>
        private bool
            scl_state;

        private bool
            sda_state;

        /// <summary>
        /// Starts high, and InterpretData also sets both current levels high before its loop, so
        /// the first sample is compared against an idle, high bus.
        /// </summary>
        private bool
            last_scl_state = true;

        private bool
            last_sda_state = true;

        /// <summary>
        /// The byte being assembled, together with the sample positions where its address-bit, R/W
        /// and ACK slots begin. InitDataInterpreter resets everything in it except nack, which it
        /// reads to decide whether to reload BitCount.
        /// </summary>
        private I2CDataElementType
            DataElement;

        /// <summary>
        /// True while waiting for an SCL rising edge to sample SDA, false while waiting for the
        /// falling edge that opens the next bit slot; each edge flips it.
        /// </summary>
        private bool
            BitReady;

        /// <summary>
        /// True from a start condition until a stop; while it is false the loop only searches for a
        /// start.
        /// </summary>
        private bool
            ProtocoleStarted;

        /// <summary>
        /// Set by the first SCL fall after a start or repeated start and kept across every byte of
        /// the transaction; only a stop or a restart clears it.
        /// </summary>
        private bool
            DataFrameStarted;

        /// <summary>
        /// True while a byte is partly clocked. A stop or restart flushes such a byte through
        /// ShowPartialData, and with IgnoreStopWhileDataInterpreting set, stop checks are skipped
        /// while it is true.
        /// </summary>
        private bool
            DataFrameActive;

        /// <summary>
        /// Kind of the next byte; it moves from an address stage through the second 10-bit address
        /// byte (when used) and the command byte to data bytes, and InitI2CInterpreter sets it back
        /// to the address stage.
        /// </summary>
        private I2CStageType
            I2C_Stage;

        /// <summary>
        /// Counts down on each rising edge from 9: after the first value bit it is 8, after the
        /// last value bit 1 (7-bit stage: 2, then 1 after R/W), after the ACK bit 0, and -1 means
        /// more clock pulses than a byte holds.
        /// </summary>
        private sbyte
            BitCount = -1;

        /// <summary>
        /// Sample of the latest rising edge in the current byte, or -1 right after
        /// InitDataInterpreter; a stop uses it to place the STOP item.
        /// </summary>
        private int
            SCLRisePosition = -1;

        /// <summary>
        /// Where the current byte began; ShowPartialData places its error marker here.
        /// </summary>
        private int
            DataFrameStartPosition = -1;

        private int
            LastRisingEdgePosition = -1;

        /// <summary>
        /// Number of data bytes since the last stop or restart; it becomes the 1-based index packed
        /// above bit 10 of each data payload.
        /// </summary>
        private uint
            DataCount;

        /// <summary>
        /// 0xffffffff until an address is decoded. For a 10-bit address it first holds the two
        /// header bits shifted left by 8, and the second address byte is then ORed in.
        /// </summary>
        private uint
            I2C_Address = 0xffffffff;

        private uint
            I2C_Command = 0xffffffff;

        public InterpreterI2C(int mxchns)
            :
            base(mxchns)
        {
        }

        /// <summary>
        /// InterpretData overwrites this and every other text property on each call, so values
        /// assigned beforehand do not last.
        /// </summary>
        public string AddressPrefix
        {
            get;
            set;
        }

        public string CommandPrefix
        {
            get;
            set;
        }

        public string DataPrefix
        {
            get;
            set;
        }

        public string HexPrefix
        {
            get;
            set;
        }

        public string HexSuffix
        {
            get;
            set;
        }

        public string BinPrefix
        {
            get;
            set;
        }

        public string BinSuffix
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public string ErrorNACKMessage
        {
            get;
            set;
        }

        /// <summary>
        /// When set, a byte cut short by a stop or restart is still shown if all of its value bits
        /// were read; otherwise an error marker is placed instead.
        /// </summary>
        public bool ShowIncompleteData
        {
            get;
            set;
        }

        /// <summary>
        /// When set, a stop condition arriving while a byte is partly clocked is not acted on.
        /// </summary>
        public bool IgnoreStopWhileDataInterpreting
        {
            get;
            set;
        }

        /// <summary>
        /// When set, a start condition inside a transaction is not treated as a repeated start, and
        /// bit decoding carries on.
        /// </summary>
        public bool IgnoreRestartCondition
        {
            get;
            set;
        }

        /// <summary>
        /// When off, a NACKed byte leaves BitCount at 0, so the next clock pulse in the same
        /// transaction drives it to -1 and is reported as a NACK error.
        /// </summary>
        public bool IgnoreNackErrors
        {
            get;
            set;
        }

        /// <summary>
        /// iamt8bitsRW makes the first byte be read as a full 8-bit value including the R/W bit;
        /// any other value starts in the 7-bit address stage.
        /// </summary>
        public I2CAddressModeType AddressMode
        {
            get;
            set;
        }

        /// <summary>
        /// Initialize/Reset the interpreter.
        /// </summary>
        private void InitI2CInterpreter()
        {
            // Runs before the loop, after each stop and after each restart, so every transaction
            // begins again with an address byte.
            I2C_Stage = I2CStageType.ADDRESS_7BIT_STAGE;

            if (AddressMode == I2CAddressModeType.iamt8bitsRW)
            {
                I2C_Stage = I2CStageType.ADDRESS_8BIT_STAGE;
            }

            I2C_Address = 0xffffffff;
            I2C_Command = 0xffffffff;

            // Restarting the count makes data numbering begin again at 1 after each stop or
            // restart.
            DataCount = 0;
        }

        /// <summary>
        /// Checks the I2C start/repeat condition.
        /// </summary>
        /// <returns></returns>
        private bool CheckProtocoleStarted()
        {
            // Start or repeated start: SCL is high on both samples while SDA falls from high to
            // low.
            return scl_state && last_scl_state && !sda_state && last_sda_state;
        }

        /// <summary>
        /// Checks the I2C stop condition.
        /// </summary>
        /// <returns></returns>
        private bool CheckProtocoleStopped()
        {
            // Stop: SCL is high on both samples while SDA rises from low to high.
            return scl_state && last_scl_state && sda_state && !last_sda_state;
        }

        /// <summary>
        /// Checks the I2C data frame condition.
        /// </summary>
        /// <returns></returns>
        private bool CheckDataFrameStarted()
        {
            // An SCL fall while SDA was low on the previous sample, which is what the first clock
            // fall after a start looks like; it is only consulted while DataFrameStarted is false.
            return !last_sda_state && last_scl_state && !scl_state;
        }

        /// <summary>
        /// Checks the I2C start data changes condition.
        /// </summary>
        /// <returns></returns>
        private bool CheckStartDataChangeCondition()
        {
            return last_scl_state && !scl_state;
        }

        /// <summary>
        /// Checks the I2C bit read condition.
        /// </summary>
        /// <returns></returns>
        private bool CheckBitDataReadCondition()
        {
            return !last_scl_state && scl_state;
        }

        /// <summary>
        /// Initialize the data (value) variables of interpreter.
        /// </summary>
        /// <param name="position">The starting position of DataElement.</param>
        private void InitDataInterpreter(int position)
        {
            // BitCount is reloaded unless the last byte was NACKed and NACK errors count; in that
            // case it stays 0, and the next rising edge brings it to -1, which is reported as an
            // error.
            if (IgnoreNackErrors == true || DataElement.nack == false)
            {
                BitCount = 9;
            }

            // The caller is at the falling edge that opens the first bit slot, so the next event
            // to wait for is a rising edge.
            BitReady = true;
            DataElement.value = 0;
            DataElement.addr10bit9 = false;
            DataElement.addr10bit8 = false;
            DataElement.value_ready = false;
            DataElement.readmode = true;
            DataElement.error = false;
            // Positions of -1 mark slots not reached yet; ShowPartialData adds R/W and ACK items
            // only for positions that are 0 or above, and each falling-edge case fills a position
            // only once.
            DataElement.position_value = position;
            DataElement.position_addr10bit9 = -1;
            DataElement.position_addr10bit8 = -1;
            DataElement.position_readmode = -1;
            DataElement.position_nack = -1;
            DataFrameActive = false;
            DataFrameStartPosition = position;
            SCLRisePosition = -1;
        }

        /// <summary>
        /// Gets a 7bit address data.
        /// </summary>
        /// <param name="position">Current position.</param>
        /// <returns><c>true</c> if SDA content can be processed as data; otherwise <c>false</c>.</returns>
        private bool Get7BitAddressData(int position)
        {
            // On a falling edge, BitCount says which slot is now opening. Example: after bit 2 of
            // the address is sampled, BitCount is 4, and this fall marks where address bit 1
            // begins.
            if (BitReady == false)                                      // Falling edge
            {
                BitReady = CheckStartDataChangeCondition();

                if (BitReady == true)                                   // New bit!
                {
                    switch (BitCount)
                    {
                        // The first bit has been sampled, so the byte is now in progress and must
                        // be flushed if a stop or restart cuts it off.
                        case 8:
                            DataFrameActive = true;
                            return false;

                        case 4:
                            if (DataElement.position_addr10bit9 < 0)
                            {
                                DataElement.position_addr10bit9 = position;
                            }

                            return false;

                        case 3:
                            if (DataElement.position_addr10bit8 < 0)
                            {
                                DataElement.position_addr10bit8 = position;
                            }

                            return false;

                        case 2:
                            if (DataElement.position_readmode < 0)
                            {
                                DataElement.position_readmode = position;
                            }

                            return false;

                        case 1:
                            if (DataElement.position_nack < 0)
                            {
                                DataElement.position_nack = position;
                            }

                            return false;

                        // The ACK bit has been sampled and SCL has fallen again, so the byte is
                        // complete; true tells InterpretData to emit it.
                        case 0:
                            DataFrameActive = false;
                            return true;

                        // More pulses than a byte holds, or clocking after a NACK when NACK errors
                        // count. It is returned as a finished byte carrying the error flag.
                        case -1:
                            DataElement.error = true;
                            return true;
                    }
                }
            }
            else                                                        // Rising edge
            {
                if (CheckBitDataReadCondition() == true)
                {
                    SCLRisePosition = position;
                    BitReady = false;
                    DataFrameActive = true;
                    LastRisingEdgePosition = position;

                    // At -1 nothing more is stored, but the following falling edge returns the
                    // error again, so each extra clock pulse repeats the error until a stop or
                    // restart.
                    if (BitCount >= 0)
                    {
                        --BitCount;

                        // Shifting by BitCount - 2 maps BitCount 8..2 to bits 6..0, so value holds
                        // the 7-bit address without the R/W bit. Example: the first bit gives
                        // BitCount 8 and sets bit 6.
                        switch (BitCount)
                        {
                            // Bit 1 of the 7-bit value; a 10-bit header carries address bit 9
                            // here, so it is also kept as its own flag for the ONE/ZERO item.
                            case 3:                                     // 10 bit address ready
                                if (sda_state == true)                  // 1 bit of DataElement.value
                                {
                                    DataElement.value |= (uint)1 << (BitCount - 2);
                                    DataElement.addr10bit9 = true;
                                }

                                return false;

                            case 2:                                     // Third address bit ready
                                if (sda_state == true)
                                {
                                    DataElement.value |= (uint)1 << (BitCount - 2);
                                    DataElement.addr10bit8 = true;
                                }

                                // All seven address bits are in, so ShowPartialData can display
                                // the address even if R/W or ACK never arrives.
                                DataElement.value_ready = true;

                                return false;

                            case 1:                                     // Read/Write bit ready
                                DataElement.readmode = sda_state;

                                return false;

                            case 0:                                     // Nack/Ack bit ready
                                DataElement.nack = sda_state;

                                return false;

                            case -1:                                    // More then 9 clock pulses
                                DataElement.error = true;

                                return true;

                            default:
                                if (sda_state == true)
                                {
                                    DataElement.value |= (uint)1 << (BitCount - 2);
                                }

                                return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a 8bit data.
        /// </summary>
        /// <param name="position">Current position.</param>
        /// <returns><c>true</c> if SDA content can be processed as data; otherwise <c>false</c>.</returns>
        private bool Get8BitData(int position)
        {
            // Works the same way as Get7BitAddressData, but records only the ACK slot position,
            // and DataFrameActive is set on the falling edge after the first bit rather than on
            // the rising edge.
            if (BitReady == false)                                      // Falling edge
            {
                BitReady = CheckStartDataChangeCondition();

                if (BitReady == true)                                   // New bit!
                {
                    switch (BitCount)
                    {
                        case 8:
                            DataFrameActive = true;
                            return false;

                        case 1:
                            if (DataElement.position_nack < 0)
                            {
                                DataElement.position_nack = position;
                            }

                            return false;

                        case 0:
                            DataFrameActive = false;
                            return true;

                        case -1:
                            DataElement.error = true;
                            return true;
                    }
                }
            }

            else                                                        // Rising edge
            {
                if (CheckBitDataReadCondition() == true)
                {
                    SCLRisePosition = position;
                    BitReady = false;
                    LastRisingEdgePosition = position;

                    if (BitCount >= 0)
                    {
                        // Shifting by BitCount - 1 fills bits 7..0 MSB first. Example: SDA samples
                        // 1,0,1,0,0,1,0,1 give 0xA5.
                        --BitCount;

                        switch (BitCount)
                        {
                            case 1:                                     // Second data bit ready
                                if (sda_state == true)
                                {
                                    DataElement.value |= (uint)1 << (BitCount - 1);
                                }

                                // The last value bit is in, so a partial flush can still show the
                                // whole byte.
                                DataElement.value_ready = true;

                                return false;

                            case 0:                                     // Nack/Ack bit ready
                                DataElement.nack = sda_state;

                                return false;

                            case -1:                                    // More then 9 clock pulses
                                DataElement.error = true;

                                return true;

                            default:
                                if (sda_state == true)
                                {
                                    DataElement.value |= (uint)1 << (BitCount - 1);
                                }

                                return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Show partial data.
        /// </summary>
        /// <param name="sample_position">Current position - used only if error occured due to data problems.</param>
        private void ShowPartialData(int sample_position)
        {
            // Cleared first because the byte is being closed, whichever branch runs.
            DataFrameActive = false;

            // Without value_ready the byte lost some value bits, so the else branch marks the span
            // from the byte start to sample_position as an error.
            if (ShowIncompleteData == true && DataElement.value_ready == true)
            {
                I2CInterpreterPayloadType value;
                value.value = 0;
                value.control = I2CPayloadControlType.NO_PREFIX;

                switch (I2C_Stage)
                {
                    case I2CStageType.ADDRESS_8BIT_STAGE:
                        // In 8-bit mode, a byte whose upper five bits are 00001 (0x08 to 0x0F) is
                        // labelled high-speed and carries value 0.
                        uint address8 = DataElement.value & 0xF8;

                        if (address8 == 0x08u)
                        {
                            value.control = I2CPayloadControlType.HS_PREFIX;
                        }
                        else
                        {
                            value.value = DataElement.value;
                            value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                        }
                        break;

                    case I2CStageType.ADDRESS_7BIT_STAGE:
                        // In 7-bit mode the same check uses bits 6..2, which equal 00001 (address
                        // 0x04 to 0x07).
                        uint address7 = DataElement.value & 0x7c;

                        if (address7 == 0x04u)
                        {
                            value.control = I2CPayloadControlType.HS_PREFIX;
                        }
                        else
                        {
                            value.value = DataElement.value;
                            value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                        }
                        break;

                    case I2CStageType.ADDRESS_10BIT_STAGE:
                        // Merges the partial second byte into the header bits, as the complete
                        // 10-bit path does.
                        I2C_Address |= DataElement.value;
                        value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                        value.value = I2C_Address;

                        break;

                    case I2CStageType.COMMAND_STAGE:
                        value.control = I2CPayloadControlType.COMMAND_PREFIX;
                        value.value = DataElement.value;
                        break;

                    case I2CStageType.DATA_STAGE:
                        value.control = I2CPayloadControlType.NO_PREFIX;
                        value.value = DataElement.value;
                        break;
                }

                // Add interpreter item for data (address, command, and data:
                AddInterpreterItem(DataElement.position_value, value);

                // Add interpreter item for Write/Read bit:
                if (I2C_Stage == I2CStageType.ADDRESS_7BIT_STAGE)
                {
                    if (DataElement.position_readmode >= 0)
                    {
                        value.value = 0;
                        value.control = (DataElement.readmode == true ? I2CPayloadControlType.READ_PREFIX : I2CPayloadControlType.WRITE_PREFIX);
                        AddInterpreterItem(DataElement.position_readmode, value);
                    }
                }

                // Add interpreter item for Nack/Ack bit:
                if (DataElement.position_nack >= 0)
                {
                    value.value = 0;
                    value.control = (DataElement.nack == true ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX);
                    AddInterpreterItem(DataElement.position_nack, value);
                }
            }
            else
            {
                I2CInterpreterPayloadType value;
                value.control = I2CPayloadControlType.ERROR_PREFIX;
                value.value = 0;
                AddInterpreterItem(DataFrameStartPosition, value);
                // The position-only item closes the error span at the point where the byte
                // stopped.
                AddInterpreterItem(sample_position);
            }
        }

        public override void SetDefaults(OptionBag bag, Int32 pin)
        {
            base.SetDefaults(bag, pin);
            // Defaults for the pin: AddressMode 0, NACK errors ignored, incomplete data shown,
            // stop and restart conditions honoured.
            bag.SetOption(OptionNameVersion("I2CAddressMode"), pin, 0);
            bag.SetOption(OptionNameVersion("I2CIgnoreNackErrors"), pin, 1);
            bag.SetOption(OptionNameVersion("I2CShowIncompleteData"), pin, 1);
            bag.SetOption(OptionNameVersion("I2CIgnoreStopWhileDataInterpreting"), pin, 0);
            bag.SetOption(OptionNameVersion("I2CIgnoreRestartCondition"), pin, 0);
            // A two-entry channel array {0, 1}; InterpretData reads SDA from ChannelList[0] and
            // SCL from ChannelList[1].
            bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, new Int32[2] { 0, 1 });
        }

        public override void ReadOptions(OptionBag bag, Int32 pin)
        {
            base.ReadOptions(bag, pin);
            AddressMode = (I2CAddressModeType)bag.IntOption(OptionNameVersion("I2CAddressMode"), pin);
            // Flags are stored as integers, and any nonzero value reads as true; WriteOptions
            // stores 1 or 0.
            IgnoreNackErrors = bag.IntOption(OptionNameVersion("I2CIgnoreNackErrors"), pin) != 0;
            ShowIncompleteData = bag.IntOption(OptionNameVersion("I2CShowIncompleteData"), pin) != 0;
            IgnoreStopWhileDataInterpreting = bag.IntOption(OptionNameVersion("I2CIgnoreStopWhileDataInterpreting"), pin) != 0;
            IgnoreRestartCondition = bag.IntOption(OptionNameVersion("I2CIgnoreRestartCondition"), pin) != 0;
        }

        public override void WriteOptions(OptionBag bag, Int32 pin)
        {
            base.WriteOptions(bag, pin);
            bag.SetOption(OptionNameVersion("I2CAddressMode"), pin, (Int32)AddressMode);
            bag.SetOption(OptionNameVersion("I2CIgnoreNackErrors"), pin, IgnoreNackErrors == true ? 1 : 0);
            bag.SetOption(OptionNameVersion("I2CShowIncompleteData"), pin, ShowIncompleteData == true ? 1 : 0);
            bag.SetOption(OptionNameVersion("I2CIgnoreStopWhileDataInterpreting"), pin, IgnoreStopWhileDataInterpreting == true ? 1 : 0);
            bag.SetOption(OptionNameVersion("I2CIgnoreRestartCondition"), pin, IgnoreRestartCondition == true ? 1 : 0);
        }

        public override InterpreterType GetInterpreterType()
        {
            return InterpreterType.itI2c;
        }

        public override Int32 RunConfiguration(ViewModelCoordinatorBase crd, Int32 itemnumber, Object DigitalChannelList, Object ilist, Object inactiveilist, Object dchannel)
        {
            // The static coordinator holds crd only while the view model is constructed, and is
            // null again before the dialog runs.
            ViewModelBase.CurrentCoordinator = crd;
            InterpreterI2CViewModel v = new InterpreterI2CViewModel();
            ViewModelBase.CurrentCoordinator = null;
            return v.RunDialog(this, itemnumber, DigitalChannelList, ilist, inactiveilist, dchannel);
        }

        public override void InterpretData(Int32[] Data, Int32 begin, Int32 end, Measure msr)
        {
            AddressPrefix = "ADDR=";
            CommandPrefix = "CMD=";
            DataPrefix = "D#=";
            HexPrefix = "0x";
            HexSuffix = "";
            BinPrefix = "";
            BinSuffix = "b";
            ErrorMessage = "!ERROR";
            ErrorNACKMessage = "!NACK ERROR";

            // "D#=" becomes "D{0}=", so FormattedValue can insert the data byte index with
            // string.Format.
            DataPrefix = DataPrefix.Replace("#", "{0}");
            // The prefix is added on top of the text set above, giving "!!ERROR".
            ErrorMessage = "!" + ErrorMessage;

            base.InterpretData(Data, begin, end, msr);

            // With fewer than two channels, no decoding is possible, but completion is still
            // raised.
            if (ChannelList.Count < 2)
            {
                RaiseDataInterpreted();
                return;
            }

            // sda_mask masks the data line (ChannelList[0]) and scl_mask the clock line
            // (ChannelList[1]) within each packed sample word.
            int
                sda_mask = 1 << (byte)ChannelList[0];

            int
                scl_mask = 1 << (byte)ChannelList[1];

            int
                position = begin;

            // A position-only item at the start of the range.
            AddInterpreterItem(position);

            ProtocoleStarted = false;
            DataFrameStarted = false;
            BitReady = false;
            // BitCount stays -1 until the first data frame reloads it.
            BitCount = -1;

            // Both lines are treated as idle high, so a trace whose first sample has SCL high and
            // SDA low is read as a start at begin.
            scl_state = true;
            sda_state = true;

            InitI2CInterpreter();

            // Starts as NACK; the start and restart branches clear it, which lets
            // InitDataInterpreter load 9 into BitCount for the first byte.
            DataElement.nack = true;

            while (position <= end)
            {
                // The previous levels must be saved before the current sample is read, because
                // every condition check compares the pair.
                last_scl_state = scl_state;
                scl_state = ((Data[position] & scl_mask) != 0 ? true : false);
                last_sda_state = sda_state;
                sda_state = ((Data[position] & sda_mask) != 0 ? true : false);

                // Before a data frame, the loop is in one of three states: waiting for a start,
                // checking for a stop right after a start, or waiting for the first clock fall.
                if (DataFrameStarted == false)
                {
                    if (ProtocoleStarted == false)                                              // Looking for protocol start
                    {
                        ProtocoleStarted = CheckProtocoleStarted();

                        if (ProtocoleStarted == true)                                           // Start/Repeat protocol start
                        {
                            I2CInterpreterPayloadType value;
                            value.control = I2CPayloadControlType.START_PREFIX;
                            value.value = 0;

                            // The START item goes one sample before the SDA edge, but never before
                            // begin.
                            int samplePosition = position - 1;
                            if (samplePosition < begin)
                            {
                                samplePosition = begin;
                            }

                            AddInterpreterItem(samplePosition, value);
                            // Clearing nack makes the next InitDataInterpreter reload BitCount,
                            // even after a NACKed transaction.
                            DataElement.nack = false;
                        }

                        ++position;
                        continue;
                    }
                    else                                                                        // Protocol started
                    {
                        ProtocoleStarted = !CheckProtocoleStopped();

                        if (ProtocoleStarted == false)                                          // Stop protocol
                        {
                            // A stop fewer than 3 samples after LastDataPosition, directly
                            // following S or Sr, removes that start item instead of adding a stop.
                            if (position - LastDataPosition < 3)
                            {
                                I2CPayloadControlType control = GetLastInterpreterItemValue().control;

                                if (control == I2CPayloadControlType.START_PREFIX ||
                                      control == I2CPayloadControlType.RESTART_PREFIX)
                                {
                                    DeleteLastInterpreterItem();
                                }
                            }
                            else
                            {
                                int samplePosition = position + 1;
                                if (samplePosition > end)
                                {
                                    samplePosition = end;
                                }

                                // STOP is centred between LastDataPosition and the sample after
                                // the edge. Example: LastDataPosition 100 and a stop at 200 give
                                // samplePosition 201 and x = 150.
                                int x = (LastDataPosition + samplePosition) / 2;

                                I2CInterpreterPayloadType value;
                                value.control = I2CPayloadControlType.STOP_PREFIX;
                                value.value = 0;
                                AddInterpreterItem(x, value);
                                AddInterpreterItem(samplePosition);
                            }

                            ++position;
                            continue;
                        }
                        else                                                                    // Looking for data frame start
                        {
                            DataFrameStarted = CheckDataFrameStarted();

                            if (DataFrameStarted == false)
                            {
                                ++position;
                                continue;
                            }
                            else                                                                // Data fame started
                            {
                                // There is no continue here, so the same sample also goes through
                                // the stop, restart and stage checks below; the stage routine is
                                // now waiting for a rising edge, which this falling-edge sample is
                                // not.
                                DataFrameStartPosition = position;
                                InitDataInterpreter(position);
                            }
                        }
                    }
                }

                // Stop checks run except when IgnoreStopWhileDataInterpreting is set and a byte is
                // partly clocked.
                if ((IgnoreStopWhileDataInterpreting && DataFrameActive) == false)
                {
                    ProtocoleStarted = !CheckProtocoleStopped();

                    if (ProtocoleStarted == false)
                    {
                        int samplePosition;

                        // The STOP item goes at the last rising edge of the cut-off byte when
                        // there is one; otherwise one sample before the edge, but not before
                        // begin.
                        if (SCLRisePosition >= 0)
                        {
                            samplePosition = SCLRisePosition;
                        }
                        else
                        {
                            samplePosition = position - 1;
                            if (samplePosition < begin)
                            {
                                samplePosition = begin;
                            }
                        }

                        // A partly clocked byte is flushed first, so its items come before the
                        // STOP item.
                        if (DataFrameActive)
                        {
                            ShowPartialData(samplePosition);
                        }

                        I2CInterpreterPayloadType value;
                        value.control = I2CPayloadControlType.STOP_PREFIX;
                        value.value = 0;
                        AddInterpreterItem(samplePosition, value);
                        // The closing position-only item goes one sample after the edge, but not
                        // past end.
                        samplePosition = position + 1;
                        if (samplePosition > end)
                        {
                            samplePosition = end;
                        }

                        AddInterpreterItem(samplePosition);

                        // Resetting the stage and clearing DataFrameStarted returns the loop to
                        // waiting for the next start, since ProtocoleStarted is now false.
                        InitI2CInterpreter();
                        DataFrameStarted = false;

                        ++position;
                        continue;
                    }
                }

                // A start inside a transaction is a repeated start. ProtocoleStarted stays true,
                // so the loop then waits for the first clock fall of the new address byte.
                if (IgnoreRestartCondition == false)
                {
                    if (CheckProtocoleStarted() == true)
                    {
                        if (DataFrameActive)
                        {
                            // The cut-off byte is closed one sample before the SDA edge that forms
                            // the repeated start.
                            ShowPartialData(position - 1);
                        }

                        I2CInterpreterPayloadType value;
                        value.control = I2CPayloadControlType.RESTART_PREFIX;
                        value.value = 0;

                        int samplePosition = position - 1;
                        if (samplePosition < begin)
                        {
                            samplePosition = begin;
                        }

                        AddInterpreterItem(samplePosition, value);
                        InitI2CInterpreter();
                        DataFrameStarted = false;
                        DataElement.nack = false;
                    }
                }

                // Each stage routine returns true once per finished byte, on the SCL fall after
                // the ACK bit or on an error.
                switch (I2C_Stage)
                {
                    case I2CStageType.ADDRESS_8BIT_STAGE:
                        if (Get8BitData(position) == true)                                      // Prepare data
                        {
                            I2CInterpreterPayloadType value;
                            value.value = 0;

                            // Each stage handles errors the same way: the error payload goes to
                            // ChangeLastInterpreterItemValue, with a NACK variant when the nack
                            // flag is still set. The byte counter is not reloaded, so further
                            // pulses repeat this until a stop or restart.
                            if (DataElement.error == true)                                      // Error!
                            {
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.ERROR_NACK_PREFIX : I2CPayloadControlType.ERROR_PREFIX;
                                ChangeLastInterpreterItemValue(value);
                                DataElement.error = false;
                            }
                            else
                            {
                                value.value = DataElement.value;

                                // In 8-bit mode the byte includes R/W: 0x01 is labelled a start
                                // byte and 0x00 a general call; neither changes the stage.
                                switch (DataElement.value)
                                {
                                    case 0x01:                                                  // Start byte
                                        value.control = I2CPayloadControlType.START_BYTE_PREFIX;
                                        AddInterpreterItem(DataElement.position_value, value);
                                        value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                        AddInterpreterItem(DataElement.position_nack, value);
                                        break;

                                    case 0x00:                                                  // General call
                                        value.control = I2CPayloadControlType.GENERAL_CALL_PREFIX;
                                        AddInterpreterItem(DataElement.position_value, value);
                                        value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                        AddInterpreterItem(DataElement.position_nack, value);
                                        break;

                                    default:
                                        uint address = DataElement.value & 0xF8;
                                        if (address == 0x08u)
                                        {
                                            value.control = I2CPayloadControlType.HS_PREFIX;
                                            AddInterpreterItem(DataElement.position_value, value);
                                            value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                            AddInterpreterItem(DataElement.position_nack, value);
                                            break;
                                        }

                                        I2C_Address = DataElement.value;

                                        value.value = DataElement.value;
                                        value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                                        AddInterpreterItem(DataElement.position_value, value);
                                        value.value = 0;
                                        value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                        AddInterpreterItem(DataElement.position_nack, value);
                                        // Bit 0 is R/W: a read goes straight to data bytes, as in
                                        // 7-bit mode.
                                        I2C_Stage = (DataElement.value & 1) != 0 ? I2CStageType.DATA_STAGE : I2CStageType.COMMAND_STAGE;
                                        break;
                                }

                                // The next byte is timed from this falling edge, and a
                                // position-only item marks the boundary.
                                InitDataInterpreter(position);
                                AddInterpreterItem(position);
                            }
                        }
                        break;

                    case I2CStageType.ADDRESS_7BIT_STAGE:
                        if (Get7BitAddressData(position) == true)                               // Prepare data
                        {
                            I2CInterpreterPayloadType value;
                            value.value = 0;

                            if (DataElement.error == true)                                      // Error!
                            {
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.ERROR_NACK_PREFIX : I2CPayloadControlType.ERROR_PREFIX;
                                ChangeLastInterpreterItemValue(value);
                                DataElement.error = false;
                            }
                            else
                            {
                                value.value = DataElement.value;

                                switch (DataElement.value)
                                {
                                    // Address 0 with R/W set is labelled a start byte; with R/W
                                    // clear it is a general call. The stage does not change.
                                    case 0x00:                                                  // General call/Start byte
                                        if (DataElement.readmode == true)
                                        {
                                            value.control = I2CPayloadControlType.START_BYTE_PREFIX;
                                            AddInterpreterItem(DataElement.position_value, value);
                                            value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                            AddInterpreterItem(DataElement.position_nack, value);
                                        }
                                        else
                                        {
                                            value.control = I2CPayloadControlType.GENERAL_CALL_PREFIX;
                                            AddInterpreterItem(DataElement.position_value, value);
                                            value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                            AddInterpreterItem(DataElement.position_nack, value);
                                        }
                                        break;

                                    default:

                                        // Bits 6..2 of the 7-bit value: 0x04 (00001xx) is labelled
                                        // high-speed and 0x78 (11110xx) is a 10-bit address
                                        // header.
                                        uint address = DataElement.value & 0x7c;

                                        switch (address)
                                        {
                                            case 0x04:                                          // High Speed Mode address
                                                value.control = I2CPayloadControlType.HS_PREFIX;
                                                AddInterpreterItem(DataElement.position_value, value);
                                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                                AddInterpreterItem(DataElement.position_nack, value);
                                                break;

                                            case 0x78:                                          // 10 bit address mode
                                                // The two low header bits become address bits 9 and
                                                // 8. Example: header 0x7A gives 0x7A & 0x03 = 2, so
                                                // I2C_Address = 0x200.
                                                I2C_Address = (DataElement.value & 0x03) << 8;

                                                value.control = I2CPayloadControlType.A10_PREFIX;
                                                AddInterpreterItem(DataElement.position_value, value);

                                                value.control = (DataElement.addr10bit9 == true ? I2CPayloadControlType.ONE_PREFIX : I2CPayloadControlType.ZERO_PREFIX);
                                                AddInterpreterItem(DataElement.position_addr10bit9, value);

                                                value.control = (DataElement.addr10bit8 == true ? I2CPayloadControlType.ONE_PREFIX : I2CPayloadControlType.ZERO_PREFIX);
                                                AddInterpreterItem(DataElement.position_addr10bit8, value);

                                                value.control = (DataElement.readmode == true ? I2CPayloadControlType.READ_PREFIX : I2CPayloadControlType.WRITE_PREFIX);
                                                AddInterpreterItem(DataElement.position_readmode, value);

                                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                                AddInterpreterItem(DataElement.position_nack, value);

                                                // A read header (after Sr) carries no second
                                                // address byte: data bytes follow.
                                                I2C_Stage = DataElement.readmode == true ? I2CStageType.DATA_STAGE : I2CStageType.ADDRESS_10BIT_STAGE;
                                                break;

                                            default:                                            // 7bit address mode
                                                I2C_Address = DataElement.value;

                                                value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                                                value.value = DataElement.value;
                                                AddInterpreterItem(DataElement.position_value, value);
                                                value.value = 0;

                                                value.control = (DataElement.readmode == true ? I2CPayloadControlType.READ_PREFIX : I2CPayloadControlType.WRITE_PREFIX);
                                                AddInterpreterItem(DataElement.position_readmode, value);

                                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                                AddInterpreterItem(DataElement.position_nack, value);

                                                I2C_Stage = DataElement.readmode == true ? I2CStageType.DATA_STAGE : I2CStageType.COMMAND_STAGE;
                                                break;
                                        }
                                        break;
                                }

                                InitDataInterpreter(position);
                                AddInterpreterItem(position);
                            }
                        }
                        break;

                    case I2CStageType.ADDRESS_10BIT_STAGE:
                        if (Get8BitData(position) == true)                                      // Prepare data
                        {
                            I2CInterpreterPayloadType value;
                            value.value = 0;

                            if (DataElement.error == true)                                      // Error!
                            {
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.ERROR_NACK_PREFIX : I2CPayloadControlType.ERROR_PREFIX;
                                ChangeLastInterpreterItemValue(value);
                                DataElement.error = false;
                            }
                            else
                            {
                                // Completes the 10-bit address. Example: 0x200 with a second byte
                                // 0x34 gives 0x234.
                                I2C_Address |= DataElement.value;

                                value.control = I2CPayloadControlType.ADDRESS_PREFIX;
                                value.value = I2C_Address;
                                AddInterpreterItem(DataElement.position_value, value);
                                value.value = 0;
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                AddInterpreterItem(DataElement.position_nack, value);

                                // After a write to a 10-bit address, the next byte is read as the
                                // command.
                                I2C_Stage = I2CStageType.COMMAND_STAGE;

                                InitDataInterpreter(position);
                                AddInterpreterItem(position);
                            }
                        }
                        break;

                    case I2CStageType.COMMAND_STAGE:
                        if (Get8BitData(position) == true)                                      // Prepare data
                        {
                            I2CInterpreterPayloadType value;

                            value.value = 0;

                            if (DataElement.error == true)                                      // Error!
                            {
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.ERROR_NACK_PREFIX : I2CPayloadControlType.ERROR_PREFIX;
                                ChangeLastInterpreterItemValue(value);
                                DataElement.error = false;
                            }
                            else
                            {
                                I2C_Command = DataElement.value;

                                value.control = I2CPayloadControlType.COMMAND_PREFIX;
                                value.value = I2C_Command;
                                AddInterpreterItem(DataElement.position_value, value);
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                value.value = 0;
                                AddInterpreterItem(DataElement.position_nack, value);

                                // Every later byte until a stop or restart is read as data.
                                I2C_Stage = I2CStageType.DATA_STAGE;

                                InitDataInterpreter(position);
                                AddInterpreterItem(position);
                            }
                        }
                        break;

                    case I2CStageType.DATA_STAGE:
                        if (Get8BitData(position) == true)                                      // Prepare data
                        {
                            I2CInterpreterPayloadType value;

                            value.value = 0;

                            if (DataElement.error == true)                                      // Error!
                            {
                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.ERROR_NACK_PREFIX : I2CPayloadControlType.ERROR_PREFIX;
                                ChangeLastInterpreterItemValue(value);
                                DataElement.error = false;
                            }
                            else
                            {
                                ++DataCount;

                                value.control = I2CPayloadControlType.DATA_PREFIX;
                                // The 1-based byte index goes above bit 10, leaving bits 0..9 for
                                // the value. Example: a third byte 0x5A gives 0x5A | (3 << 10) =
                                // 0xC5A.
                                value.value = DataElement.value | (DataCount << 10);
                                AddInterpreterItem(DataElement.position_value, value);

                                value.control = (DataElement.nack == true) ? I2CPayloadControlType.NACK_PREFIX : I2CPayloadControlType.ACK_PREFIX;
                                value.value = 0;
                                AddInterpreterItem(DataElement.position_nack, value);

                                InitDataInterpreter(position);
                                AddInterpreterItem(position);
                            }
                        }
                        break;
                }

                ++position;
            }

            // A closing position-only item at end, added only when the range covers more than one
            // sample.
            if (end > begin)
            {
                AddInterpreterItem(end);
            }

            RaiseDataInterpreted();
        }

        /// <summary>
        /// Turns a payload into display text: control codes for bus events return fixed strings,
        /// and the rest combine a prefix or suffix label with the value written in the current
        /// Format.
        /// </summary>
        protected override string FormattedValue(I2CInterpreterPayloadType payload)
        {
            string
                Res = "";

            string
                Closer = "";

            switch (payload.control)
            {
                case I2CPayloadControlType.ERROR_PREFIX:
                    return ErrorMessage;

                case I2CPayloadControlType.ERROR_NACK_PREFIX:
                    return ErrorNACKMessage;

                case I2CPayloadControlType.ONE_PREFIX:
                    return "1";

                case I2CPayloadControlType.ZERO_PREFIX:
                    return "0";

                case I2CPayloadControlType.GENERAL_CALL_PREFIX:
                    Closer = ":<GENERAL CALL>";
                    break;

                case I2CPayloadControlType.START_BYTE_PREFIX:
                    Closer = ":<START>";
                    break;

                case I2CPayloadControlType.HS_PREFIX:
                    Closer = ":<HSPEED>";
                    break;

                case I2CPayloadControlType.A10_PREFIX:
                    Closer = ":<A10>";
                    break;

                case I2CPayloadControlType.START_PREFIX:
                    return "S";

                case I2CPayloadControlType.RESTART_PREFIX:
                    return "Sr";

                case I2CPayloadControlType.STOP_PREFIX:
                    return "P";

                case I2CPayloadControlType.ACK_PREFIX:
                    return "A";

                case I2CPayloadControlType.NACK_PREFIX:
                    return "?~A";

                case I2CPayloadControlType.WRITE_PREFIX:
                    return "W";

                case I2CPayloadControlType.READ_PREFIX:
                    return "R";

                case I2CPayloadControlType.ADDRESS_PREFIX:
                    Res = AddressPrefix;
                    break;

                case I2CPayloadControlType.COMMAND_PREFIX:
                    Res = CommandPrefix;
                    break;

                case I2CPayloadControlType.DATA_PREFIX:
                    // Recovers the byte index from the upper bits. Example: 0xC5A gives (0xC5A &
                    // 0xFFFFFC00) >> 10 = 3, so the prefix reads "D3=".
                    Res = string.Format(DataPrefix, (payload.value & 0xFFFFFC00) >> 10);
                    break;
            }

            // Only the low 10 bits are shown, which is enough for a 10-bit address. Example: a
            // data payload 0xC5A in HEX becomes "D3=0x5A".
            switch (Format)
            {
                case InterpreterFormatType.HEX:
                    // X2 sets a minimum width, so a 10-bit address such as 0x234 prints as "234".
                    return string.Format(Res + HexPrefix + "{0:X2}" + HexSuffix + Closer, payload.value & 0x3ff);

                case InterpreterFormatType.BIN:
                    return Res + BinPrefix + Convert.ToString(payload.value & 0x3ff, 2) + BinSuffix + Closer;

                case InterpreterFormatType.DEC:
                    return Res + Convert.ToString(payload.value & 0x3ff) + Closer;

                case InterpreterFormatType.ASCII:
                    // In ASCII format, addresses and commands are still shown in hex; all other
                    // payloads look up ASCII_table using the low byte of the value.
                    if (payload.control == I2CPayloadControlType.ADDRESS_PREFIX || payload.control == I2CPayloadControlType.COMMAND_PREFIX)
                    {
                        return string.Format(Res + HexPrefix + "{0:X2}" + Closer, payload.value & 0x3ff);
                    }

                    return string.Format("{0}", ASCII_table[(byte)payload.value & 255]);
            }

            // Reached only for a Format outside the four handled above, and returns just the
            // label.
            return Res;
        }
    }
}
