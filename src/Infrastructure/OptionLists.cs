/*
 * Holds fixed tables of choices (sensor types, mass, time and frequency units, FFT windows, bus
 * interpreters and their SPI, I2C, RS-232 and pulse-counter settings, test shifts and head points)
 * and hands each out as an OptionList through one lookup keyed by OptionListKey. Each table is a
 * static readonly OptionItem array, whose entries carry the key, an order number, display text and
 * a value, paired with a static field that caches the list built from it. GetOptionList switches
 * on the key, fills the cache on first use and returns either the shared list or, with forceclone,
 * a new list over the same array. The cache fields are private, so that switch is the only path
 * that fills or reads them.
 */
using System;

namespace Infrastructure
{
    /// <summary>
    /// Being static, the tables and caches last for the whole process and are shared by all
    /// callers; no member here ever sets a filled cache back to null.
    /// </summary>
    public static class OptionLists
    {
        /// <summary>
        /// The order values here are not unique: AT and T share 30 with S, so anything sorting on
        /// that number cannot tell those three apart.
        /// </summary>
        private static readonly OptionItem[] SensorType = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSensorType, 10, "A: m/s2", SensorTypeType.sttA),
            new OptionItem(OptionListKey.olkSensorType, 20, "V: mm/s", SensorTypeType.sttV),
            new OptionItem(OptionListKey.olkSensorType, 30, "S: um", SensorTypeType.sttS),
            new OptionItem(OptionListKey.olkSensorType, 30, "AT: m/s2, °C", SensorTypeType.sttAT),
            new OptionItem(OptionListKey.olkSensorType, 30, "T: °C", SensorTypeType.sttT)
        };

        /// <summary>
        /// Null until the first olkSensorType request; from then on it holds the one list handed to
        /// every caller that does not force a clone.
        /// </summary>
        private static OptionList mSensorType;

        private static OptionList mRotorDisbalanceUnits;

        /// <summary>
        /// The last value is a multiplier against grams, so "kg" is 1000 and "g" is 1.
        /// </summary>
        private static readonly OptionItem[] MassUnits = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkMassUnits, 10, "g", 1),
            new OptionItem(OptionListKey.olkMassUnits, 20, "dag", 10),
            new OptionItem(OptionListKey.olkMassUnits, 30, "kg", 1000)
        };

        /// <summary>
        /// On that gram scale, 2.5 kg is 2.5 × 1000 = 2500 g, and 250 dag is 250 × 10 = 2500 g, the
        /// same mass.
        /// </summary>
        private static OptionList mMassUnits;


        /// <summary>
        /// Values are multipliers against nanoseconds: 1 ms is 1,000,000 and 1 s is 1,000,000,000,
        /// which still fits in an int.
        /// </summary>
        private static readonly OptionItem[] TimeUnits = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkTimeUnits, 10, "ns", 1),
            new OptionItem(OptionListKey.olkTimeUnits, 20, "µs", 1000),
            new OptionItem(OptionListKey.olkTimeUnits, 30, "ms", 1000000),
            new OptionItem(OptionListKey.olkTimeUnits, 40, "s", 1000000000),
        };

        /// <summary>
        /// Neighbouring entries differ by a factor of 1000, so 2,500,000 ns is 2,500 µs, which is
        /// 2.5 ms.
        /// </summary>
        private static OptionList mTimeUnits;

        /// <summary>
        /// Values are multipliers against hertz, e.g. "MHz" is 1,000,000.
        /// </summary>
        private static readonly OptionItem[] FrequencyUnits = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkFrequencyUnits, 10, "Hz", 1),
            new OptionItem(OptionListKey.olkFrequencyUnits, 20, "KHz", 1000),
            new OptionItem(OptionListKey.olkFrequencyUnits, 30, "MHz", 1000000),
        };

        /// <summary>
        /// As with the time units, each step up is a factor of 1000: 4,000 Hz is 4 KHz, which is
        /// 0.004 MHz.
        /// </summary>
        private static OptionList mFrequencyUnits;

        /// <summary>
        /// Orders run 10 to 80 in steps of 10 with no ties, and each entry has its own window type,
        /// so here the order number alone identifies an entry.
        /// </summary>
        private static readonly OptionItem[] ChannelWindow = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelWindow, 10, "Rectangle", FftWindowType.fwtRectangle),
            new OptionItem(OptionListKey.olkChannelWindow, 20, "Triangle", FftWindowType.fwtTriangle),
            new OptionItem(OptionListKey.olkChannelWindow, 30, "Flat top", FftWindowType.fwtFlatTop),
            new OptionItem(OptionListKey.olkChannelWindow, 40, "Blackman", FftWindowType.fwtBlackman),
            new OptionItem(OptionListKey.olkChannelWindow, 50, "Gaussian", FftWindowType.fwtGaussian),
            new OptionItem(OptionListKey.olkChannelWindow, 60, "Hamming", FftWindowType.fwtHamming),
            new OptionItem(OptionListKey.olkChannelWindow, 70, "Hanning", FftWindowType.fwtHanning),
            new OptionItem(OptionListKey.olkChannelWindow, 80, "Harris", FftWindowType.fwtHarris),
        };

        /// <summary>
        /// Filled on the first olkChannelWindow request, like the other caches.
        /// </summary>
        private static OptionList mChannelWindow;

        /// <summary>
        /// Seven entries ordered 10 to 70 with no ties; the display text is short ("State",
        /// "PulseCNT") while the value is the full enum member, so text and value are matched only
        /// by position in this array.
        /// </summary>
        private static readonly OptionItem[] Interpreters = new OptionItem[]
        {new OptionItem(OptionListKey.olkInterpreter, 10, "BUS", InterpreterType.itBus),
            new OptionItem(OptionListKey.olkInterpreter, 20, "SPI", InterpreterType.itSpi),
            new OptionItem(OptionListKey.olkInterpreter, 30, "I2C", InterpreterType.itI2c),
            new OptionItem(OptionListKey.olkInterpreter, 40, "RS-232", InterpreterType.itRs232),
            new OptionItem(OptionListKey.olkInterpreter, 50, "OneWire", InterpreterType.itOneWire),
            new OptionItem(OptionListKey.olkInterpreter, 60, "State", InterpreterType.itStateAnalyzer),
            new OptionItem(OptionListKey.olkInterpreter, 70, "PulseCNT", InterpreterType.itPulseCounter)
        };

        /// <summary>
        /// Shared by all olkInterpreter callers that do not force a clone.
        /// </summary>
        private static OptionList mInterpreters;

        /// <summary>
        /// The extra trailing argument is 1 for the numeric formats and 0 for ASCII, the only text
        /// format.
        /// </summary>
        private static readonly OptionItem[] InterpreterFormats = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkInterpreterFormat, 10, "HEX", InterpreterFormatType.HEX, 1),
            new OptionItem(OptionListKey.olkInterpreterFormat, 20, "DEC", InterpreterFormatType.DEC, 1),
            new OptionItem(OptionListKey.olkInterpreterFormat, 30, "BIN", InterpreterFormatType.BIN, 1),
            new OptionItem(OptionListKey.olkInterpreterFormat, 40, "ASCII", InterpreterFormatType.ASCII, 0)
        };

        private static OptionList mInterpreterFormats;

        /// <summary>
        /// MSB first is at order 10 here, while RS232Order puts LSB first at 10, so sorting by
        /// order lists the opposite choice first in the two protocols.
        /// </summary>
        private static readonly OptionItem[] SPIBitOrders = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSPIBitOrder, 10, "MSB first", SPIBitOrderType.sbotMSB),
            new OptionItem(OptionListKey.olkSPIBitOrder, 20, "LSB first", SPIBitOrderType.sbotLSB)
        };

        private static OptionList mSPIBitOrders;

        /// <summary>
        /// Rising is at 10 and Falling at 20 here, whereas SPISelectOption puts Falling at 30
        /// before Rising at 40.
        /// </summary>
        private static readonly OptionItem[] SPIDataEdge = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSPIDataEdge, 10, "Rising", SPIDataEdgeType.sdetRising),
            new OptionItem(OptionListKey.olkSPIDataEdge, 20, "Falling", SPIDataEdgeType.sdetFalling)
        };

        private static OptionList mSPIDataEdge;

        /// <summary>
        /// The text is the digit itself and the value the matching enum member, so "2" maps to
        /// sdvst2; the text is never parsed into a number.
        /// </summary>
        private static readonly OptionItem[] SPIDataValidSCK = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSPIDataValidSCK, 10, "0", SPIDataValidSCKType.sdvst0),
            new OptionItem(OptionListKey.olkSPIDataValidSCK, 20, "1", SPIDataValidSCKType.sdvst1),
            new OptionItem(OptionListKey.olkSPIDataValidSCK, 30, "2", SPIDataValidSCKType.sdvst2),
            new OptionItem(OptionListKey.olkSPIDataValidSCK, 40, "3", SPIDataValidSCKType.sdvst3)
        };
        
        private static OptionList mSPIDataValidSCK;

        /// <summary>
        /// Two kinds of choice share this list: the chip-select active levels Low and High at 10
        /// and 20, then two edges at 30 and 40.
        /// </summary>
        private static readonly OptionItem[] SPISelectOption = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSPISelectOption, 10, "Low", SPISelectOptionType.ssetCSActiveZero),
            new OptionItem(OptionListKey.olkSPISelectOption, 20, "High", SPISelectOptionType.ssetCSActiveOne),
            new OptionItem(OptionListKey.olkSPISelectOption, 30, "Falling", SPISelectOptionType.ssetFalling),
            new OptionItem(OptionListKey.olkSPISelectOption, 40, "Rising", SPISelectOptionType.ssetRising)
        };

        private static OptionList mSPISelectOption;

        /// <summary>
        /// Period options are named by the edges that bound them: a rising period runs falling to
        /// falling, a falling period rising to rising.
        /// </summary>
        private static readonly OptionItem[] PCPulseTypes =
            new OptionItem[]
            {
                new OptionItem(OptionListKey.olkPCEdgeType, 10, "Rising Edge", PCPulseOptionType.petRisingEdge),
                new OptionItem(OptionListKey.olkPCEdgeType, 20, "Falling Edge", PCPulseOptionType.petFallingEdge),
                new OptionItem(OptionListKey.olkPCEdgeType, 30, "Any Edge", PCPulseOptionType.petAnyEdge),
                new OptionItem(OptionListKey.olkPCEdgeType, 40, "Rising Period (falling-to-falling)",
                    PCPulseOptionType.petRisingPeriod),
                new OptionItem(OptionListKey.olkPCEdgeType, 50, "Falling Period (rising-to-rising)",
                    PCPulseOptionType.petFallingPeriod),
                new OptionItem(OptionListKey.olkPCEdgeType, 60, "Positive Pulse (rising-falling)",
                    PCPulseOptionType.petPositivePulse),
                new OptionItem(OptionListKey.olkPCEdgeType, 70, "Negative Pulse (falling-rising)",
                    PCPulseOptionType.petNegativePulse)
            };

        /// <summary>
        /// Named after neither its array, PCPulseTypes, nor its key, olkPCEdgeType; only the
        /// olkPCEdgeType case ties the three together, so renaming one means updating that case.
        /// </summary>
        private static OptionList mPCEdges;

        /// <summary>
        /// The values come from PCSyncAndSelectOption while the key is olkPCLevelType, so the enum
        /// type and the key name differ.
        /// </summary>
        private static readonly OptionItem[] PCLevels = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkPCLevelType, 10, "Low", PCSyncAndSelectOption.pltLow),
            new OptionItem(OptionListKey.olkPCLevelType, 20, "High", PCSyncAndSelectOption.pltHigh)
        };

        private static OptionList mPCLevels;

        /// <summary>
        /// The first entry covers both 7-bit and 10-bit addressing under one value; the second is
        /// the mode whose address byte already holds the read/write bit.
        /// </summary>
        private static readonly OptionItem[] I2CAddressMode = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkI2CAddressMode, 10, "7/10 bits", I2CAddressModeType.iamt7bits),
            new OptionItem(OptionListKey.olkI2CAddressMode, 20, "8 bits with R/W in address",
                I2CAddressModeType.iamt8bitsRW)
        };

        private static OptionList mI2CAddressMode;

        /// <summary>
        /// The order value steps by 10 with each higher rate, so the list stays ascending by rate;
        /// the stored value is the rate itself in baud.
        /// </summary>
        private static readonly OptionItem[] RS232BaudRate = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232BaudRate, 10, "110", 110),
            new OptionItem(OptionListKey.olkRS232BaudRate, 20, "200", 200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 30, "300", 300),
            new OptionItem(OptionListKey.olkRS232BaudRate, 40, "400", 400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 50, "600", 600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 60, "800", 800),
            new OptionItem(OptionListKey.olkRS232BaudRate, 70, "1200", 1200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 80, "1600", 1600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 90, "2400", 2400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 100, "3200", 3200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 110, "4800", 4800),
            new OptionItem(OptionListKey.olkRS232BaudRate, 120, "6400", 6400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 130, "9600", 9600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 140, "14400", 14400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 150, "19200", 19200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 160, "38400", 38400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 170, "43200", 43200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 180, "56000", 56000),
            new OptionItem(OptionListKey.olkRS232BaudRate, 190, "57600", 57600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 200, "115200", 115200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 210, "172800", 172800),
            new OptionItem(OptionListKey.olkRS232BaudRate, 220, "230400", 230400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 230, "345600", 345600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 240, "460800", 460800),
            new OptionItem(OptionListKey.olkRS232BaudRate, 250, "691200", 691200),
            new OptionItem(OptionListKey.olkRS232BaudRate, 260, "921600", 921600),
            new OptionItem(OptionListKey.olkRS232BaudRate, 270, "1382400", 1382400),
            new OptionItem(OptionListKey.olkRS232BaudRate, 280, "1843200", 1843200)
        };

        /// <summary>
        /// Built from 28 entries, orders 10 to 280, where the nth entry has order n × 10; for
        /// example 115200 is the 20th entry, with order 200.
        /// </summary>
        private static OptionList mRS232BaudRate;

        /// <summary>
        /// The stored value is the number of data bits, from 5 to 9.
        /// </summary>
        private static readonly OptionItem[] RS232Length = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232Length, 10, "5 bits", 5),
            new OptionItem(OptionListKey.olkRS232Length, 20, "6 bits", 6),
            new OptionItem(OptionListKey.olkRS232Length, 30, "7 bits", 7),
            new OptionItem(OptionListKey.olkRS232Length, 40, "8 bits", 8),
            new OptionItem(OptionListKey.olkRS232Length, 50, "9 bits", 9)
        };

        /// <summary>
        /// Text and value agree, e.g. "8 bits" holds 8.
        /// </summary>
        private static OptionList mRS232Length;

        /// <summary>
        /// Mark shares order 30 with Even, so the two cannot be told apart by order alone.
        /// </summary>
        private static readonly OptionItem[] RS232Parity = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232Parity, 10, "None", RS232ParityType.rptNone),
            new OptionItem(OptionListKey.olkRS232Parity, 20, "Odd", RS232ParityType.rptOdd),
            new OptionItem(OptionListKey.olkRS232Parity, 30, "Even", RS232ParityType.rptEven),
            new OptionItem(OptionListKey.olkRS232Parity, 30, "Mark", RS232ParityType.rptMark)
        };

        private static OptionList mRS232Parity;

        /// <summary>
        /// The text "1.5" is for display only; the value is the enum member rpt1_5Bits, so no
        /// fractional number is stored.
        /// </summary>
        private static readonly OptionItem[] RS232StopBits = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232StopBits, 10, "1", RS232StopBitType.rpt1Bit),
            new OptionItem(OptionListKey.olkRS232StopBits, 20, "1.5", RS232StopBitType.rpt1_5Bits),
            new OptionItem(OptionListKey.olkRS232StopBits, 30, "2", RS232StopBitType.rpt2Bits)
        };

        private static OptionList mRS232StopBits;

        private static readonly OptionItem[] RS232Order = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232Order, 10, "LSB first", RS232OrderType.rotLSBFirst),
            new OptionItem(OptionListKey.olkRS232Order, 20, "MSB first", RS232OrderType.rotMSBFirst)
        };

        private static OptionList mRS232Order;

        /// <summary>
        /// Both choices use the same key and differ only in the RS232StandardType value.
        /// </summary>
        private static readonly OptionItem[] RS232Type = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkRS232Type, 10, "RS-232", RS232StandardType.Rs232),
            new OptionItem(OptionListKey.olkRS232Type, 20, "UART", RS232StandardType.Uart)
        };

        private static OptionList mRS232Type;

        /// <summary>
        /// The text here is a pair of number and unit rather than a plain string; the value is the
        /// shift in degrees.
        /// </summary>
        private static readonly OptionItem[] TestShifts = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkTestShifts, 10, Tuple.Create("45", "deg"), 45),
            new OptionItem(OptionListKey.olkTestShifts, 20, Tuple.Create("90", "deg"), 90),
        };

        /// <summary>
        /// Each entry's int value equals the number in the first element of its text tuple, e.g.
        /// Tuple.Create("45", "deg") holds 45; only the int is numeric.
        /// </summary>
        private static OptionList mTestShifts;

        /// <summary>
        /// Five entries with values 0 to 4, where order is (value + 1) × 10, e.g. value 3 sits at
        /// order 40.
        /// </summary>
        private static readonly OptionItem[] HeadPoints = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkHeadPoints, 10, "0", 0),
            new OptionItem(OptionListKey.olkHeadPoints, 20, "1", 1),
            new OptionItem(OptionListKey.olkHeadPoints, 30, "2", 2),
            new OptionItem(OptionListKey.olkHeadPoints, 40, "3", 3),
            new OptionItem(OptionListKey.olkHeadPoints, 50, "4", 4),
        };

        private static OptionList mHeadPoints;

        /// <summary>
        /// Builds each list on first request and caches it for later calls, so every caller without
        /// forceclone shares one OptionList instance. Changes one caller makes to the shared list
        /// are seen by all the others. With forceclone a fresh list is built from the same item
        /// array on every call, and the cache is still filled. The arg parameter is not read. Any
        /// key without a case here, including olkRotorDisbalanceUnits, returns null, so callers
        /// must handle null. The lazy checks take no lock, so two threads calling at once may each
        /// build a list and one result is overwritten.
        /// </summary>
        public static OptionList GetOptionList(OptionListKey olk, object arg = null, bool forceclone = false)
        {
            // Every case repeats the same three steps: test the cache field, build it from its
            // array if null, then return it or a fresh list. A new table needs its own array,
            // field and case written the same way, or its key falls through to the default and
            // yields null.
            switch (olk)
            {
                case OptionListKey.olkSensorType:
                    if (mSensorType == null)
                    {
                        mSensorType = new OptionList(SensorType);
                    }
                    // The cached field is filled even when a clone is returned, so a forced call
                    // also primes the cache.
                    return forceclone ? new OptionList(SensorType) : mSensorType;
                // Case order in the switch does not matter, because each key matches only one
                // case.
                case OptionListKey.olkTestShifts:
                    if (mTestShifts == null)
                    {
                        mTestShifts = new OptionList(TestShifts);
                    }
                    // Two calls without forceclone return the same instance; a third with
                    // forceclone returns a different list built from the same TestShifts array, so
                    // changes made to it are not seen through mTestShifts.
                    return forceclone ? new OptionList(TestShifts) : mTestShifts;

                case OptionListKey.olkHeadPoints:
                    if (mHeadPoints == null)
                    {
                        mHeadPoints = new OptionList(HeadPoints);
                    }
                    return forceclone ? new OptionList(HeadPoints) : mHeadPoints;

                case OptionListKey.olkMassUnits:
                    if (mMassUnits == null)
                    {
                        mMassUnits = new OptionList(MassUnits);
                    }
                    return forceclone ? new OptionList(MassUnits) : mMassUnits;

                case OptionListKey.olkTimeUnits:
                    if (mTimeUnits == null)
                    {
                        mTimeUnits = new OptionList(TimeUnits);
                    }
                    return forceclone ? new OptionList(TimeUnits) : mTimeUnits;

                case OptionListKey.olkFrequencyUnits:
                    if (mFrequencyUnits == null)
                    {
                        mFrequencyUnits = new OptionList(FrequencyUnits);
                    }

                    // The ternary is evaluated after the cache check, so even the first forced
                    // call builds two lists: one kept in mFrequencyUnits and one returned.
                    return forceclone ? new OptionList(FrequencyUnits) : mFrequencyUnits;

                case OptionListKey.olkChannelWindow:
                    if (mChannelWindow == null)
                    {
                        mChannelWindow = new OptionList(ChannelWindow);
                    }
                    return forceclone ? new OptionList(ChannelWindow) : mChannelWindow;

                case OptionListKey.olkInterpreter:
                    if (mInterpreters == null)
                    {
                        mInterpreters = new OptionList(Interpreters);
                    }
                    return forceclone ? new OptionList(Interpreters) : mInterpreters;

                case OptionListKey.olkInterpreterFormat:
                    if (mInterpreterFormats == null)
                    {
                        mInterpreterFormats = new OptionList(InterpreterFormats);
                    }
                    return forceclone ? new OptionList(InterpreterFormats) : mInterpreterFormats;

                case OptionListKey.olkSPIBitOrder:
                    if (mSPIBitOrders == null)
                    {
                        mSPIBitOrders = new OptionList(SPIBitOrders);
                    }
                    return forceclone ? new OptionList(SPIBitOrders) : mSPIBitOrders;

                case OptionListKey.olkSPIDataEdge:
                    if (mSPIDataEdge == null)
                    {
                        mSPIDataEdge = new OptionList(SPIDataEdge);
                    }
                    return forceclone ? new OptionList(SPIDataEdge) : mSPIDataEdge;

                case OptionListKey.olkSPIDataValidSCK:
                    if (mSPIDataValidSCK == null)
                    {
                        mSPIDataValidSCK = new OptionList(SPIDataValidSCK);
                    }
                    return forceclone ? new OptionList(SPIDataValidSCK) : mSPIDataValidSCK;

                case OptionListKey.olkSPISelectOption:
                    if (mSPISelectOption == null)
                    {
                        mSPISelectOption = new OptionList(SPISelectOption);
                    }
                    return forceclone ? new OptionList(SPISelectOption) : mSPISelectOption;

                case OptionListKey.olkPCEdgeType:
                    if (mPCEdges == null)
                    {
                        // The array used is PCPulseTypes and the cache is mPCEdges, so this
                        // pairing exists only here.
                        mPCEdges = new OptionList(PCPulseTypes);
                    }
                    return forceclone ? new OptionList(PCPulseTypes) : mPCEdges;

                case OptionListKey.olkPCLevelType:
                    if (mPCLevels == null)
                    {
                        mPCLevels = new OptionList(PCLevels);
                    }
                    return forceclone ? new OptionList(PCLevels) : mPCLevels;

                case OptionListKey.olkI2CAddressMode:
                    if (mI2CAddressMode == null)
                    {
                        mI2CAddressMode = new OptionList(I2CAddressMode);
                    }
                    return forceclone ? new OptionList(I2CAddressMode) : mI2CAddressMode;

                case OptionListKey.olkRS232BaudRate:
                    if (mRS232BaudRate == null)
                    {
                        mRS232BaudRate = new OptionList(RS232BaudRate);
                    }
                    // The shared list holds all 28 rates in array order; a forced clone starts
                    // from that same order.
                    return forceclone ? new OptionList(RS232BaudRate) : mRS232BaudRate;

                case OptionListKey.olkRS232Length:
                    if (mRS232Length == null)
                    {
                        mRS232Length = new OptionList(RS232Length);
                    }
                    return forceclone ? new OptionList(RS232Length) : mRS232Length;

                case OptionListKey.olkRS232Parity:
                    if (mRS232Parity == null)
                    {
                        mRS232Parity = new OptionList(RS232Parity);
                    }
                    return forceclone ? new OptionList(RS232Parity) : mRS232Parity;

                case OptionListKey.olkRS232StopBits:
                    if (mRS232StopBits == null)
                    {
                        mRS232StopBits = new OptionList(RS232StopBits);
                    }
                    return forceclone ? new OptionList(RS232StopBits) : mRS232StopBits;

                case OptionListKey.olkRS232Order:
                    if (mRS232Order == null)
                    {
                        mRS232Order = new OptionList(RS232Order);
                    }
                    return forceclone ? new OptionList(RS232Order) : mRS232Order;

                case OptionListKey.olkRS232Type:
                    if (mRS232Type == null)
                    {
                        mRS232Type = new OptionList(RS232Type);
                    }
                    return forceclone ? new OptionList(RS232Type) : mRS232Type;

                // No list is cached for mRotorDisbalanceUnits, so its key reaches this branch.
                default:
                    // Returning null instead of throwing means an unknown key surfaces only where
                    // a caller dereferences the result.
                    return null;
            }
        }
    }
}
