namespace Infrastructure
{
    /// <summary>
    /// ztNone is 0, so zoom is off by default.
    /// </summary>
    public enum ZoomType
    {
        /// <summary>Zoom off</summary>
        ztNone,
        /// <summary>Breadcrumbs - unzoom all</summary>
        ztAll,
        /// <summary>Zoom in</summary>
        ztIn,
        /// <summary>Zoom out</summary>
        ztOut,
        /// <summary>Zoom in only OX, OY</summary>
        ztInXY,
        /// <summary>Area search</summary>
        ztArea
    }

    /// <summary>
    /// sttAT and sttT are the variants that carry a time axis.
    /// </summary>
    public enum SensorTypeType
    {
        sttA, // Arbitr
        sttV, // Velocity
        sttS, // Speed
        sttAT, // Arbitr with time axes
        sttT // Tachomertr with Time axes
    }

    /// <summary>
    /// A drag goes through Start, then Continue, then Stop, and returns to None when idle.
    /// </summary>
    public enum TriggerDragModeType
    {
        tdmtNone,
        tdmtStart,
        tdmtContinue,
        tdmtStop
    }

    /// <summary>
    /// Keys of the values a hardware class answers through GetOption.
    /// </summary>
    public enum OptionKey
    {
        okHardwareType,
        okMaxBufferSize,
        okOptionsText,
        okFPGAPresent,
        okDigitalChannelsMaxCount,
        okAnalogChannelsMaxCount,
        okTriggerOffset,
        okAUXDividerResolutionFactor,
        okMaxFftBufferSize,
        okPGChannelsMaxCount,
        okTestsOnlyOptionsDisplayable,
        okAUXDividerBaseFactor,
        okAUXDividerValueMaximum
    }

    /// <summary>
    /// Keys of the option lists. The hardware serves the keys up to 1000; OptionLists serves the
    /// keys above 1000.
    /// </summary>
    public enum OptionListKey
    {
        olkSamplingRates = 1,
        olkChannelGain,
        olkChannelProbe,
        olkFftBufLengths,
        olkChannelDisplaySet,
        olkFftChannelDisplaySet,
        olkChannelCoupling,
        olkChannelEdge,
        olkDeviceMode,
        olkPGResolution,
        olkLevelCondition,
        olkNoiseRejection,
        olkCaptureMode,
        olkInterLevelCondition,
        olkPinAuxConnection,
        olkDigitalInputTreshold,
        olkDigitalOutputTreshold,
        olkWindowTension,
        olkBufferSize,

        olkSensorType = 1001,
        olkMassUnits,
        olkTimeUnits,
        olkFrequencyUnits,
        olkChannelWindow,
        olkInterpreter,
        olkInterpreterFormat,
        olkSPIBitOrder,
        olkSPIDataEdge,
        olkSPIDataValidSCK,
        olkSPISelectOption,
        olkPCEdgeType,
        olkPCLevelType,
        olkI2CAddressMode,
        olkRS232BaudRate,
        olkRS232Length,
        olkRS232Parity,
        olkRS232StopBits,
        olkRS232Order,
        olkRS232Type,
        olkTestShifts,
        olkHeadPoints,
        olkRotorDisbalanceUnits
    }

    /// <summary>
    /// The numbers are persisted (ini file, signal and log trailers) and the threshold switch of
    /// the LogicDAQ hardware uses them raw, so the order is the one that switch fixes.
    /// </summary>
    public enum DeviceModeType
    {
        dmtNone,
        dmtBasicAx2Dx16Rx1,
        dmtBasicAx2Dx0Rx2,
        dmtBasicAx2Dx0Rx2Pl1,
        dmtBasicAx2Dx0Rx2Pl2,
        dmtStandardAx0Dx16Rx2,
        dmtBasicAx0Dx32Rx1,
        dmtAdvancedAx2PGx16Rx1,
        dmtAdvancedAx2PGx8Dx8Rx1,
        dmtAdvancedAx0PGx16Dx16Rx1,
        dmtAdvancedAx0PGx32Dx0Rx1,
        /// <summary>Window-size modes the shell switches on; no mode list offers them.</summary>
        MTLogic1ch,
        MTScope1ch,
        MTScope2ch,
        MTScopeMixed,
        /// <summary>Modes whose capture takes twice the buffer time; no mode list offers them.</summary>
        TriAxial,
        HiPrecDual,
        /// <summary>Display layouts the signal view switches on; no mode list offers them.</summary>
        dmtV_Envelope_V,
        dmtZ,
        dmtFFT
    }

    /// <summary>
    /// Analog channels; the value is the channel index.
    /// </summary>
    public enum Channel
    {
        A,
        B
    }

    /// <summary>
    /// Which analog channels are drawn: Sum is "A + B", Diff is "B + A" on channel B's axis.
    /// </summary>
    public enum ChannelDisplaySetType
    {
        None,
        Both,
        A,
        B,
        Sum,
        Diff,
        XY,
        /// <summary>Export set the oscilloscope's coordinator switches on; no list offers it.</summary>
        Mixed
    }

    public enum CursorType
    {
        X,
        Y,
        Z,
        T,
        S
    }

    public enum CursorUnitType
    {
        Time,
        Frequency,
        SamplesCount,
        VoltageChannelA,
        VoltageChannelB
    }

    public enum MouseMoveType
    {
        None,
        Enter,
        Move,
        Leave
    }

    /// <summary>
    /// The command parameter of the capture start, stop and force buttons.
    /// </summary>
    public enum CaptureType
    {
        ctStart,
        ctStop,
        ctForce
    }

    public enum FftWindowType
    {
        fwtRectangle,
        fwtTriangle,
        fwtFlatTop,
        fwtBlackman,
        fwtGaussian,
        fwtHamming,
        fwtHanning,
        fwtHarris
    }

    public enum InterpreterType
    {
        itBus,
        itSpi,
        itI2c,
        itRs232,
        itOneWire,
        itStateAnalyzer,
        itPulseCounter
    }

    public enum InterpreterFormatType
    {
        HEX,
        DEC,
        BIN,
        ASCII,
        ifUnsigned
    }

    public enum SPIBitOrderType
    {
        sbotMSB,
        sbotLSB
    }

    public enum SPIDataEdgeType
    {
        sdetRising,
        sdetFalling
    }

    public enum SPIDataValidSCKType
    {
        sdvst0,
        sdvst1,
        sdvst2,
        sdvst3
    }

    public enum SPISelectOptionType
    {
        ssetCSActiveZero,
        ssetCSActiveOne,
        ssetFalling,
        ssetRising
    }

    public enum PCPulseOptionType
    {
        petRisingEdge,
        petFallingEdge,
        petAnyEdge,
        petRisingPeriod,
        petFallingPeriod,
        petPositivePulse,
        petNegativePulse
    }

    public enum PCSyncAndSelectOption
    {
        pltLow,
        pltHigh
    }

    public enum I2CAddressModeType
    {
        iamt7bits,
        iamt8bitsRW
    }

    public enum RS232ParityType
    {
        rptNone,
        rptOdd,
        rptEven,
        rptMark
    }

    public enum RS232StopBitType
    {
        rpt1Bit,
        rpt1_5Bits,
        rpt2Bits
    }

    public enum RS232OrderType
    {
        rotLSBFirst,
        rotMSBFirst
    }

    public enum RS232StandardType
    {
        Rs232,
        Uart
    }

    /// <summary>
    /// Edge condition of one digital channel in a trigger level.
    /// </summary>
    public enum DigitalChannelEdgeType
    {
        NONE,
        RISING,
        FALLING,
        BOTH
    }

    /// <summary>
    /// Pattern condition of one digital channel in a trigger level.
    /// </summary>
    public enum DigitalChannelPatternType
    {
        IGNORE,
        ALWAYS_1,
        ALWAYS_0
    }

    /// <summary>
    /// Capture mode, in the order of the capture-mode list.
    /// </summary>
    public enum GeneralModeType
    {
        GENERALMODE_AUTO,
        GENERALMODE_SINGLE,
        GENERALMODE_REPEAT
    }

    public enum LevelConditionType
    {
        Edge,
        Pattern,
        EdgeAndPattern,
        EdgeOrPattern,
        AnalogA_TRIG,
        AnalogB_TRIG
    }

    public enum ChannelGainType
    {
        CH_GAIN_50mV,
        CH_GAIN_100mV,
        CH_GAIN_200mV,
        CH_GAIN_500mV,
        CH_GAIN_1V,
        CH_GAIN_2V,
        CH_GAIN_5V,
        CH_GAIN_2_5V
    }

    public enum OperationResult
    {
        OperationOk,
        OperationCanceled,
        OperationFailed
    }
}
