/*
 * Decodes SPI words from samples in which each int holds one sample and ChannelList picks the
 * select/reset, data and clock bits. InterpretData walks the samples once. While the clock is at
 * its driving level it may shift one data bit into SPIValue. When that level ends with SPIDataSize
 * bits read, it records the word as an item from its start position plus an item at the current
 * position. Select-line changes end or drop the word in progress. Settings round-trip through an
 * OptionBag, RunConfiguration opens the settings dialog, and FormattedValue renders each payload
 * with a mark for bad words.
 */
using System.Linq;

using Infrastructure;
using Infrastructure.Base;

using ComponentsWPF.Device.ViewModels;
using Infrastructure.Calculations;

namespace ComponentsWPF.Interpreters
{
  /// <summary>
  /// Decodes SPI words from sample arrays. ChannelList[0] is the select/reset line, [1] is the data
  /// line, and [2] is the clock line that drives edges.
  /// </summary>
  public class InterpreterSpi : InterpreterBase<SPIInterpreterPayload>
  {
    #region Constructor

    public InterpreterSpi(int mxchns) : base(mxchns) { }

    #endregion

    #region Public Properties

    /// <summary>
    /// These settings are filled by ReadOptions and stored by WriteOptions under the same versioned
    /// option names; SPILineSyncPresent is stored as 0 or 1.
    /// </summary>
    public bool SPILineSyncPresent { get; set; }
    public SPIBitOrderType SPIBitOrder { get; set; }
    public int SPIDataSize { get; set; }
    public SPIDataEdgeType SPIDataEdge { get; set; }
    public SPIDataValidSCKType SPIDataValidSCK { get; set; }
    public SPISelectOptionType SPISelectOption { get; set; }

    // state of the interpreter //

    // function variables
    ulong SPIValue;
    bool SPIValueIsUnreliable;
    /// <summary>
    /// Sample position where the current word's item starts; both select-change branches emit a
    /// word only when this is not negative.
    /// </summary>
    int SPIInterpretStartPosition;
    /// <summary>
    /// Count of bits read into SPIValue for the current word; the word is complete when it equals
    /// SPIDataSize.
    /// </summary>
    sbyte BitNumber;
    int DataReadOffsetCounter = -1; // -1: offset unknown, 0: read data, >0: skip

    // called when the SPI value ends or the interpreter can no longer continue
    // decoding the data because a _select_ is turned off
    protected void ResetInterpreter(int position)
    {
      BitNumber = 0;
      SPIValue = 0;
      SPIValueIsUnreliable = false;
      // A position of -1 leaves no start, so no word can be emitted until a later reset gives a
      // real position.
      SPIInterpretStartPosition = position;
    }

    #endregion

    #region Override

    // strings are different for some formats in SPI interpreter
    public string HexPrefix { get; set; }
    /// <summary>
    /// Public, but InterpretData overwrites all four on every run.
    /// </summary>
    public string HexSuffix { get; set; }
    public string BinPrefix { get; set; }
    public string BinSuffix { get; set; }

    /// <summary>
    /// Writes defaults for every SPI setting plus the channel array {0, 1, 2}, which puts
    /// select/reset, data and clock on channels 0, 1 and 2.
    /// </summary>
    public override void SetDefaults(OptionBag bag, int pin)
    {
      base.SetDefaults(bag, pin);

      bag.SetOption(OptionNameVersion("SPILineSyncPresent"), pin, 0);
      bag.SetOption(OptionNameVersion("SPIBitOrder"), pin, (int)SPIBitOrderType.sbotLSB);
      bag.SetOption(OptionNameVersion("SPIDataSize"), pin, 8);
      bag.SetOption(OptionNameVersion("SPIDataEdge"), pin, (int)SPIDataEdgeType.sdetRising);
      bag.SetOption(OptionNameVersion("SPIDataValidSCK"), pin, (int)SPIDataValidSCKType.sdvst0);
      bag.SetOption(OptionNameVersion("SPISelectOption"), pin, (int)SPISelectOptionType.ssetCSActiveZero);
      int[] ChannelList = { 0, 1, 2 };
      bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, ChannelList);
    }

    /// <summary>
    /// This override does not read the channel array, only the six SPI settings, with enums taken
    /// from their stored int values.
    /// </summary>
    public override void ReadOptions(OptionBag bag, int pin)
    {
      base.ReadOptions(bag, pin);

      SPILineSyncPresent = bag.IntOption(OptionNameVersion("SPILineSyncPresent"), pin) != 0;
      SPIBitOrder = (SPIBitOrderType)bag.IntOption(OptionNameVersion("SPIBitOrder"), pin);
      SPIDataSize = bag.IntOption(OptionNameVersion("SPIDataSize"), pin);
      SPIDataEdge = (SPIDataEdgeType)bag.IntOption(OptionNameVersion("SPIDataEdge"), pin);
      SPIDataValidSCK = (SPIDataValidSCKType)bag.IntOption(OptionNameVersion("SPIDataValidSCK"), pin);
      SPISelectOption = (SPISelectOptionType)bag.IntOption(OptionNameVersion("SPISelectOption"), pin);
    }

    public override void WriteOptions(OptionBag bag, int pin)
    {
      base.WriteOptions(bag, pin);

      bag.SetOption(OptionNameVersion("SPILineSyncPresent"), pin, SPILineSyncPresent ? 1 : 0);
      bag.SetOption(OptionNameVersion("SPIBitOrder"), pin, (int)SPIBitOrder);
      bag.SetOption(OptionNameVersion("SPIDataSize"), pin, SPIDataSize);
      bag.SetOption(OptionNameVersion("SPIDataEdge"), pin, (int)SPIDataEdge);
      bag.SetOption(OptionNameVersion("SPIDataValidSCK"), pin, (int)SPIDataValidSCK);
      bag.SetOption(OptionNameVersion("SPISelectOption"), pin, (int)SPISelectOption);
    }

    public override InterpreterType GetInterpreterType()
    {
      return InterpreterType.itSpi;
    }

    /// <summary>
    /// The static CurrentCoordinator holds crd only while the view model is constructed and is
    /// cleared before the modal dialog runs; the dialog's result is returned unchanged.
    /// </summary>
    public override int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
    {
      ViewModelBase.CurrentCoordinator = crd;
      InterpreterSpiViewModel viewmodel = new InterpreterSpiViewModel();
      ViewModelBase.CurrentCoordinator = null;
      return viewmodel.RunDialog(this, itemnumber, DigitalChannelList, ilist, inactiveilist, dchannel);
    }

    public override void InterpretData(int[] Data, int begin, int end, Measure msr)
    {
      base.InterpretData(Data, begin, end, msr);

      // SPI format strings
      HexPrefix = "0x";
      HexSuffix = "";
      BinPrefix = "";
      BinSuffix = "b";

      SPIInterpreterPayload payload;

      // Number of samples into a driving clock level before the data bit is read.
      int DSPIStartOffset = (int)SPIDataValidSCK;
      sbyte DSPIDataBits = (sbyte)SPIDataSize;

      // discard segment, if too short
      if (end - begin + 1 <= (DSPIDataBits << 1))
      {
        // A segment needs more than two samples per data bit: with 8-bit words, 16 samples or
        // fewer are dropped, while 17 or more are decoded.
        RaiseDataInterpreted();
        return;
      }

      int SPIResetMask = 1 << ChannelList[0];
      int SPIDataMask = 1 << ChannelList[1];
      int SPIClockMask = 1 << ChannelList[2];

      // bits used in computations
      bool DataBit = (Data[begin] & SPIDataMask) != 0;
      bool DataBitPrevious;
      bool SPISelect = true;
      // DrivingEdge starts true, so a clock already at its driving level at begin does not count
      // as a new edge.
      bool DrivingEdge = true;

      // initialize decoder: first entry
      AddInterpreterItem(begin);
      ResetInterpreter(begin);

      // make selection status known also at first bit
      switch (SPISelectOption)
      {
        // reset high or reset & select high
        case SPISelectOptionType.ssetCSActiveZero:
        case SPISelectOptionType.ssetFalling:
          // Without a select line the initial state is true, which makes the loop see a drop on
          // the first sample and reset the word there. With a select line, the level at begin is
          // taken as it is, so a line that is already active does not count as a change.
          SPISelect = SPILineSyncPresent ? (Data[begin] & SPIResetMask) != 0 : true;
          break;

        // reset low or reset & select low
        case SPISelectOptionType.ssetCSActiveOne:
        case SPISelectOptionType.ssetRising:
          SPISelect = SPILineSyncPresent ? (Data[begin] & SPIResetMask) == 0 : true;
          break;
      }

      // -1 means no driving edge has been seen yet, so no bit is read until a fresh edge sets the
      // counter.
      DataReadOffsetCounter = -1;

      for (int position = begin; position <= end; position++)
      {
        DataBitPrevious = DataBit;
        DataBit = (Data[position] & SPIDataMask) != 0;
        bool DrivingEdgeBefore = DrivingEdge;
        switch (SPIDataEdge)
        {
          case SPIDataEdgeType.sdetRising:
            // DrivingEdge is true while the clock is high for the rising option and low for the
            // falling option.
            DrivingEdge = (Data[position] & SPIClockMask) != 0;
            break;
          case SPIDataEdgeType.sdetFalling:
            DrivingEdge = (Data[position] & SPIClockMask) == 0;
            break;
        }

        // select state decode
        bool WasSelected = SPISelect;
        switch (SPISelectOption)
        {
          // reset high or reset & select high
          case SPISelectOptionType.ssetCSActiveZero:
          case SPISelectOptionType.ssetFalling:
            // Without a select line SPISelect stays false, so after the first sample neither
            // select branch runs and decoding follows the clock alone.
            SPISelect = SPILineSyncPresent ? ((Data[position] & SPIResetMask) != 0) : false;
            break;

          // reset low or reset & select low
          case SPISelectOptionType.ssetCSActiveOne:
          case SPISelectOptionType.ssetRising:
            SPISelect = SPILineSyncPresent ? ((Data[position] & SPIResetMask) == 0) : false;
            break;
        }

        // interpretation functions SPI
        if (SPISelect)
        {
          // For the CS-active options, a true SPISelect pauses decoding, and the continue skips
          // the clock steps. DrivingEdge was still updated, so a level held across the pause is
          // not seen as a new edge afterwards. The falling and rising options pass through, so
          // only their change from true to false acts below.
          switch (SPISelectOption)
          {
            case SPISelectOptionType.ssetCSActiveZero:
            case SPISelectOptionType.ssetCSActiveOne:
							// show errors immediately
              if (WasSelected == false && SPIInterpretStartPosition >= 0 && BitNumber > 0)
              {
                // On entering the paused state, pending bits become a word: a complete word is
                // plain or unstable, and a shorter one gets the error mark. ResetInterpreter(-1)
                // then leaves no start until the pause ends.
                payload.value = SPIValue;
                payload.control = BitNumber == SPIDataSize ?
                  (SPIValueIsUnreliable ? SPIPayloadControlType.UNSTABLE_DATA : SPIPayloadControlType.NO_PREFIX) :
                  SPIPayloadControlType.ERROR_PREFIX;
                AddInterpreterItem(SPIInterpretStartPosition, payload);
                AddInterpreterItem(position);
                ResetInterpreter(-1);
              }
              continue;
          }
        }

        // reset data value
        if (WasSelected && !SPISelect)
        {
          // On a change from true to false, pending bits are emitted as in the paused case, and a
          // new word starts at this sample.
          if (SPIInterpretStartPosition >= 0 && BitNumber > 0)
          {
            payload.value = SPIValue;
            payload.control = BitNumber == SPIDataSize ?
                (SPIValueIsUnreliable ? SPIPayloadControlType.UNSTABLE_DATA : SPIPayloadControlType.NO_PREFIX) :
                SPIPayloadControlType.ERROR_PREFIX;
            AddInterpreterItem(SPIInterpretStartPosition, payload);
            AddInterpreterItem(position);
          }
          ResetInterpreter(position);
          continue;
        }

        // A new driving level sets the counter to the start offset, so the bit is read that many
        // samples into the level. With an offset of 2, it is read on the third sample, and a level
        // only two samples long reads no bit. A data change between the previous sample and the
        // read sample marks the word unstable.
        if (DrivingEdge)
        {
          // save edge start to detect leading clock edges inside the first data bit
          if (!DrivingEdgeBefore)
            DataReadOffsetCounter = DSPIStartOffset;

          // decoding bits on edge (if no clocks got skipped)
          if (DataReadOffsetCounter == 0)
          {
            // which bit is it?
            sbyte bitpos = SPIBitOrder == SPIBitOrderType.sbotMSB ? (sbyte)(DSPIDataBits - BitNumber - 1) : BitNumber;

            // set the bit from stream at the correct bit position in the data value
            if (DataBit)
              SPIValue |= ((ulong)1 << bitpos);

            // the first bit may be let's say noise?
            if (DataBitPrevious != DataBit)
              SPIValueIsUnreliable = true;

            // In MSB order with 8 bits the first bit went to bit 7 and the eighth goes to bit 0;
            // in LSB order the first bit went to bit 0.
            BitNumber++;
          }
          // The counter keeps falling below 0, so at most one bit is read per driving level.
          DataReadOffsetCounter--;
        }
        else if (DrivingEdgeBefore)
        {
          // falling SCK edge -> collect data
          if (BitNumber == SPIDataSize)
          {
            // The driving level just ended with a full word: the word is emitted from its start to
            // here, and the next word starts here.
            payload.value = SPIValue;
            payload.control = SPIValueIsUnreliable ? SPIPayloadControlType.UNSTABLE_DATA : SPIPayloadControlType.NO_PREFIX;
            AddInterpreterItem(SPIInterpretStartPosition, payload);
            AddInterpreterItem(position);
            ResetInterpreter(position);
          }
          else if (BitNumber == 0) {
            // No bit has been read yet, so the start moves here and earlier clock pulses without
            // data stay out of the next word's item.
            SPIInterpretStartPosition = position;
          }
        }
      }

      // finalizing
      AddInterpreterItem(end);
      // Bits of a word still unfinished at end are dropped; only the end item is added.
      RaiseDataInterpreted();
    }

    /// <summary>
    /// The control field adds a "!" mark for words cut short and a "?" mark for unstable ones
    /// before the value text. Hex output has at least two digits, so 5 shows as "0x05".
    /// </summary>
    protected override string FormattedValue(SPIInterpreterPayload payload)
    {
      // erroneous data
      string prefix;
      switch (payload.control)
      {
        case SPIPayloadControlType.ERROR_PREFIX: prefix = "!"; break;
        case SPIPayloadControlType.UNSTABLE_DATA: prefix = "?"; break;
        default: prefix = ""; break;
      }

      // different formatted output according to the selected interpreter option
      switch (Format)
      {
        // HEX
        case InterpreterFormatType.HEX: return string.Format(prefix + HexPrefix + "{0:X2}" + HexSuffix, payload.value);

        // DEC
        case InterpreterFormatType.DEC:
          {
            // Decimal output of the full unsigned value, with no prefix or suffix.
            return prefix + System.Convert.ToString(payload.value);
          }

        // BIN
        case InterpreterFormatType.BIN:
          {
            // The value is cast to long for the base-2 conversion; 5 gives "101b" with the prefix
            // and suffix set in InterpretData.
            return prefix + BinPrefix + System.Convert.ToString((long)payload.value, 2) + BinSuffix;
          }

        // ASCII
        case InterpreterFormatType.ASCII:
          {
            string line = prefix;
            switch (SPIBitOrder)
            {
              case SPIBitOrderType.sbotLSB:
                // One table lookup per started byte: a 12-bit word gives (12 + 7) / 8 = 2 bytes.
                // LSB order prints the low byte first, and MSB order prints the high byte first.
                for (int n = 0; n < ((SPIDataSize + 7) / 8); n++) line += ASCII_table[(payload.value >> (8 * n)) & 0xFF];
                break;
              case SPIBitOrderType.sbotMSB:
                for (int n = ((SPIDataSize + 7) / 8) - 1; n >= 0; n--) line += ASCII_table[(payload.value >> (8 * n)) & 0xFF];
                break;
            }
            return line;
          }

        // ERROR
        default: return "format error";
      }
    }

    #endregion
  }
}
