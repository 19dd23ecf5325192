/*
 * Decodes asynchronous serial frames from one bit of sampled logic data. InterpretData walks the
 * samples as a state machine: it waits for a fall from logic 1 to 0 and confirms the start bit at
 * its middle. It then takes each data, parity and stop bit at its middle by adding BaudRate
 * divided by the sampling rate for every sample. Each finished frame becomes an interpreter item
 * carrying its value and one error code, which FormattedValue turns into text. Settings move
 * through an OptionBag in SetDefaults, ReadOptions and WriteOptions, and RunConfiguration opens
 * the edit dialog. The decoding state lives in fields that ResetInterpreter clears for each frame.
 */
using System;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;
using ComponentsWPF.Device.ViewModels;


namespace ComponentsWPF.Interpreters
{
    public class InterpreterRS232 :
        InterpreterBase<RS232InterpreterPayload>
    {
        /// <summary>
        /// Samples in a quarter bit time; InterpretData compares the levels this far before and
        /// after each data bit's middle.
        /// </summary>
        int delta_sample;
        /// <summary>
        /// Bit times elapsed since the last sampling point. It grows by bits_per_sample on each
        /// sample, and a bit is taken whenever it reaches 1.0.
        /// </summary>
        double rs_bit_position;

        bool rs_state;
        bool prev_rs_state;

        /// <summary>
        /// Set to -1 while the start bit is being checked; afterwards it holds the index of the
        /// next data bit to store.
        /// </summary>
        sbyte bit_counter = -1;
        int current_sample = -1;

        bool interpreter_started;
        bool interpreter_stopped;
        bool interpreter_value_valid;
        int interpreter_value;
        bool interpreter_parity;
        bool interpreter_parity_valid;

        /// <summary>
        /// Error flags for the frame being decoded; only the most serious of them reaches the
        /// payload.
        /// </summary>
        bool unreliable_data;
        bool parity_error;
        bool frame_error;

        double bits_per_sample;

        RS232InterpreterPayload payload;

        public int BaudRate { get; set; }
        public int DataLength { get; set; }
        public RS232ParityType Parity { get; set; }
        public RS232StopBitType StopBits { get; set; }
        public RS232OrderType Order { get; set; }
        public RS232StandardType Type { get; set; }

        public string HexPrefix { get; set; }
        public string HexSuffix { get; set; }
        public string BinPrefix { get; set; }
        public string BinSuffix { get; set; }

        /// <summary>
        /// Clears one frame's state. The position starts at half a sample's worth of bit time,
        /// which places the edge midway between the two samples that show it.
        /// </summary>
        protected void ResetInterpreter()
        {
          interpreter_value = 0;
          bit_counter = -1;
          interpreter_value_valid = false;
          interpreter_started = false;
          interpreter_stopped = false;
          interpreter_parity = false;
          interpreter_parity_valid = false;
          parity_error = false;
          frame_error = false;
          unreliable_data = false;
          rs_bit_position =
              bits_per_sample / 2.0;
        }


        /// <summary>
        /// Returns true when the low DataLength bits of value hold an odd number of ones. For
        /// example, 0x41 with eight bits has two ones and gives false.
        /// </summary>
        protected bool GetParity(int value)
        {
          int count = 0;

          for (byte j = 0; j < DataLength; j++)
          {
            count ^= (value >> j) & 0x1;
          }

          return (count != 0);
        }


        public InterpreterRS232(int mxchns) :
            base(mxchns)
        {
            // Nothing to do.
        }


        #region IOptions Implementation

        #region Options Support
        // Set Defaults routine should be
        // implemented by individual device
        public override void SetDefaults(
            OptionBag bag, int pin)
        {
            // Set the common options
            base.SetDefaults(bag, pin);

            // Set code option settings
            // for RS232 interpreter
            bag.SetOption(
                OptionNameVersion("RS232BaudRate"),
                pin,
                2400);
            // Together with the 2400 baud default above, a fresh pin decodes 8 data bits, with
            // code 0 for parity, stop bits and order and code 1 for the standard.
            bag.SetOption(
                OptionNameVersion("RS232DataLength"),
                pin,
                8);
            bag.SetOption(
                OptionNameVersion("RS232Parity"),
                pin,
                0);
            bag.SetOption(
                OptionNameVersion("RS232StopBits"),
                pin,
                0);
            bag.SetOption(
                OptionNameVersion("RS232Order"),
                pin,
                0);
            bag.SetOption(
                OptionNameVersion("RS232Type"),
                pin,
                1);
            var pins =
                new int[1]{
                        0};
            bag.SetOption(
                OptionNameVersion(
                    "ChannelInterpreterArray"),
                pin, pins);
        }


        public override void ReadOptions(
            OptionBag bag, int pin)
        {
          // Set the common options (but) first
          base.ReadOptions(bag, pin);

          BaudRate =
              bag.IntOption(
                  OptionNameVersion("RS232BaudRate"),
                  pin);
          DataLength =
              bag.IntOption(
                  OptionNameVersion("RS232DataLength"),
                  pin);
          // The enum settings are stored as integer codes and cast back here; WriteOptions stores
          // them the same way under the same names.
          Parity =
              (RS232ParityType)
                  bag.IntOption(
                      OptionNameVersion("RS232Parity"),
                      pin);
          StopBits =
              (RS232StopBitType)
                  bag.IntOption(
                      OptionNameVersion("RS232StopBits"),
                      pin);
          Order =
              (RS232OrderType)
                  bag.IntOption(
                      OptionNameVersion("RS232Order"),
                      pin);
          Type =
              (RS232StandardType)
                  bag.IntOption(
                      OptionNameVersion("RS232Type"),
                      pin);
        }


        public override void WriteOptions(
            OptionBag bag, int pin)
        {
            // Set the common options (but) first
            base.WriteOptions(bag, pin);

            bag.SetOption(
                OptionNameVersion("RS232BaudRate"),
                pin, BaudRate);
            bag.SetOption(
                OptionNameVersion("RS232DataLength"),
                pin, DataLength);
            bag.SetOption(
                OptionNameVersion("RS232Parity"),
                pin, (int)Parity);
            bag.SetOption(
                OptionNameVersion("RS232StopBits"),
                pin, (int)StopBits);
            bag.SetOption(
                OptionNameVersion("RS232Order"),
                pin, (int)Order);
            bag.SetOption(
                OptionNameVersion("RS232Type"),
                pin, (int)Type);
        }
        #endregion
        #endregion

        public override InterpreterType GetInterpreterType()
        {
            return (InterpreterType.itRs232);
        }


        public override int RunConfiguration(
            ViewModelCoordinatorBase crd,
            int itemnumber, object DigitalChannelList,
            object ilist, object inactiveilist,
            object dchannel)
        {
          // CurrentCoordinator is set only while the view model is constructed and is cleared
          // before the dialog runs; the dialog's result code is returned.
          ViewModelBase.CurrentCoordinator = crd;
          var modalwindow = new InterpreterRS232ViewModel();
          ViewModelBase.CurrentCoordinator = null;
          return (
              modalwindow.RunDialog(this, itemnumber,
                  DigitalChannelList, ilist,
                  inactiveilist, dchannel)
              );
        }


        public override void InterpretData(int[] Data,
            int begin, int end, Measure msr)
        {
            base.InterpretData(Data, begin, end, msr);

            // The text around formatted values is set again on every decoding run.
            HexPrefix = "0x";
            HexSuffix = "";
            BinPrefix = "";
            BinSuffix = "b";

            // For example, 9600 baud sampled at 1 MHz gives 0.0096 bits per sample, about 104
            // samples per bit. Above 0.5, meaning fewer than two samples per bit, nothing is
            // decoded and only the completion event is raised.
            bits_per_sample =
                (double)BaudRate / msr.SamplingRate;
            if (bits_per_sample > 0.5)
            {
              RaiseDataInterpreted();
              return;
            }

            // Stop bit time still to wait after the first stop bit, counted from its middle. One
            // stop bit keeps 0, so a start bit right after it is not swallowed; 0.5 gives one and
            // a half and 1.0 gives two.
            double stopbitcount = 0;
            switch (StopBits)
            {
                case RS232StopBitType.rpt1_5Bits:
                    stopbitcount = 0.5;
                    break;
                case RS232StopBitType.rpt2Bits:
                    stopbitcount = 1.0;
                    break;
            }

            // Selects the bit of each sample word that carries this interpreter's first channel;
            // channel 3, for example, gives mask 8.
            int data_mask =
                (1 << ChannelList[0]);

            // An item without a payload is added at begin; the same call follows each decoded
            // frame, at the sample where that frame ended.
            int start_sample = begin;
            AddInterpreterItem(start_sample);

            // Samples in a quarter bit: 104 samples per bit gives 26. Below four samples per bit
            // the result is 0, and the neighbour checks are skipped.
            delta_sample =
                (int)(1.0 / bits_per_sample / 4.0);

            ResetInterpreter();

            switch (Type) {
              case RS232StandardType.Rs232:
                // RS232 is read inverted and Uart as sampled, so rs_state true always means the
                // logic level 1.
                rs_state = ((Data[begin] & data_mask) == 0);
                break;

              case RS232StandardType.Uart:
                rs_state = ((Data[begin] & data_mask) != 0);
                break;
            }
            // Each pass compares the current sample with the one before it; the loop runs up to
            // and including end.
            current_sample = begin + 1;
            while (current_sample <= end)
            {
                prev_rs_state = rs_state;
                switch (Type) {
                  case RS232StandardType.Rs232:
                    rs_state = ((Data[current_sample] & data_mask) == 0);
                    break;

                  case RS232StandardType.Uart:
                    rs_state = ((Data[current_sample] & data_mask) != 0);
                    break;
                }
                if (!interpreter_started)
                {
                    // The idle line is logic 1, so a fall from 1 to 0 marks a start bit, and the
                    // frame begins at this sample.
                    if (prev_rs_state == true && rs_state == false)
                    {
                        ResetInterpreter();
                        start_sample = current_sample;
                        interpreter_started = true;
                    }
                    current_sample++;
                    continue;
                }
                // Every sample after the edge advances the position by one sample's worth of bit
                // time.
                rs_bit_position += bits_per_sample;
                if (!interpreter_value_valid) {
                    // During the first half of the start bit the line must stay 0. If it returns
                    // to 1 before half a bit has passed, the frame is dropped as a glitch and the
                    // search for an edge resumes.
                    if (bit_counter < 0) {
                        if (rs_bit_position < 0.5) {
                            if (rs_state == false) {
                                current_sample++;
                                continue;
                            }
                            ResetInterpreter();
                            current_sample++;
                            continue;
                        }
                        // Half a bit after the edge is the middle of the start bit, and the
                        // position is rebased there so each later whole bit lands in the middle of
                        // the next bit. At 104 samples per bit this is about 52 samples after the
                        // edge, and data bit 0 is read about 104 samples later.
                        bit_counter = 0;
                        rs_bit_position -= 0.5;
                    }
                    // At a bit's middle the level is taken. When delta_sample is nonzero, the
                    // samples a quarter bit before and after are read too, clamped to begin and
                    // end, and any difference marks the frame as unreliable.
                    if (rs_bit_position >= 1.0) {
                        bool tmp_rs_state = rs_state;
                        if (delta_sample > 0) {
                            int position = current_sample - delta_sample;
                            if (position < begin) {
                                position = begin;
                            }
                            switch (Type) {
                              case RS232StandardType.Rs232:
                                tmp_rs_state = ((Data[position] & data_mask) == 0);
                                break;

                              case RS232StandardType.Uart:
                                tmp_rs_state = ((Data[position] & data_mask) != 0);
                                break;
                            }
                            if (rs_state != tmp_rs_state) {
                                unreliable_data = true;
                            }
                            position = current_sample + delta_sample;
                            if (position > end) {
                                position = end;
                            }
                            switch (Type) {
                              case RS232StandardType.Rs232:
                                tmp_rs_state = ((Data[position] & data_mask) == 0);
                                break;

                              case RS232StandardType.Uart:
                                tmp_rs_state = ((Data[position] & data_mask) != 0);
                                break;
                            }
                            if (rs_state != tmp_rs_state) {
                                unreliable_data = true;
                            }
                        }
                        // rotLSBFirst stores the first received bit as bit 0. rotMSBFirst stores it
                        // as bit DataLength-1.
                        switch (Order)
                        {
                            case RS232OrderType.rotLSBFirst:
                                if (rs_state == true) {
                                    interpreter_value |= (1 << bit_counter);
                                }
                                break;
                            case RS232OrderType.rotMSBFirst:
                                if (rs_state == true) {
                                    interpreter_value |= (1 << (DataLength - 1 - bit_counter));
                                }
                                break;
                        }
                        bit_counter++;
                        rs_bit_position -= 1.0;
                        // Once DataLength bits (for example 8) are stored, the value is complete
                        // and the same pass continues to the parity or stop step.
                        if (bit_counter >= DataLength) {
                            interpreter_value_valid = true;
                        }
                    }
                    if (!interpreter_value_valid) {
                        current_sample++;
                        continue;
                    }
                }
                // The parity bit is read at the next bit middle. Its check then runs again on each
                // later pass of this frame and gives the same result.
                if (Parity != RS232ParityType.rptNone) {
                    if (!interpreter_parity_valid) {
                        if (rs_bit_position < 1.0) {
                            current_sample++;
                            continue;
                        }
                        interpreter_parity = rs_state;
                        rs_bit_position -= 1.0;
                        interpreter_parity_valid = true;
                    }
                    // GetParity is true for an odd count of ones. Even parity expects the received
                    // bit to equal it, and odd parity expects its inverse: for 0x41, even parity
                    // expects 0 and odd parity expects 1.
                    bool computed_parity = GetParity(interpreter_value);
                    switch (Parity) {
                        case RS232ParityType.rptEven:
                            parity_error = (computed_parity != interpreter_parity);
                            break;
                        case RS232ParityType.rptOdd:
                            parity_error = (computed_parity == interpreter_parity);
                            break;
                    }
                }
                // At the first stop bit's middle the line must be 1, or the frame is marked as a
                // frame error.
                if (!interpreter_stopped) {
                    if (rs_bit_position < 1.0) {
                        current_sample++;
                        continue;
                    }
                    frame_error |= (rs_state == false);
                    rs_bit_position -= 1.0;
                    interpreter_stopped = true;
                }
                // The extra stop time must also stay at 1. With one stop bit the position is at
                // least 0 here, so the frame is emitted on the same pass.
                if (rs_bit_position < stopbitcount) {
                    frame_error |= (rs_state == false);
                    current_sample++;
                    continue;
                }

                // Only one error is reported: a frame error outranks a parity error, which
                // outranks unreliable data.
                payload.value = interpreter_value;
                payload.control =
                    (frame_error ?
                        RS232PayloadControlType.FRAME_ERROR_MESSAGE :
                        (parity_error ?
                            RS232PayloadControlType.PARITY_ERROR_SUFFIX :
                            (unreliable_data ?
                                RS232PayloadControlType.UNRELIABLE_DATA_PREFIX :
                                RS232PayloadControlType.NO_ERROR_PREFIX)));
                // The frame's item spans from its start edge to this sample, and a payload-free
                // item starts here, as at begin.
                AddInterpreterItem(
                    start_sample, payload);
                start_sample = current_sample;
                AddInterpreterItem(
                    start_sample);
                ResetInterpreter();

                // A frame that finishes on the last sample ends the loop.
                if (current_sample == end)
                {
                  break;
                }
                // current_sample is not advanced, and rs_state is set back to the previous
                // sample's level. The next pass therefore re-reads this sample against its
                // predecessor and can catch a start edge right here.
                rs_state = prev_rs_state;
            }

            RaiseDataInterpreted();
        }


        /// <summary>
        /// A frame error gives fixed text. Otherwise the low nine bits are formatted, preceded by ?
        /// for unreliable data, or by ! with a :PERR suffix for a parity error. For 0x41: HEX gives
        /// 0x41, DEC gives 65, BIN gives 1000001b, and a HEX parity error gives !0x41:PERR. ASCII
        /// indexes ASCII_table with the low eight bits, and any other format yields an error text.
        /// </summary>
        protected override string FormattedValue(
            RS232InterpreterPayload payload)
        {
          string ofs = "", ofe = "";
          switch (payload.control) {
            case RS232PayloadControlType.FRAME_ERROR_MESSAGE:
              return
                "!FRAME ERROR";

            case RS232PayloadControlType.
                     UNRELIABLE_DATA_PREFIX:
              ofs = "?";
              break;

            case RS232PayloadControlType.
                     PARITY_ERROR_SUFFIX:
              ofs = "!";
              ofe = ":PERR";
              break;
          }
          switch ( Format )
          {
            case InterpreterFormatType.HEX:
              return
                      (string.Format(
                          ofs + HexPrefix + "{0:X2}" + HexSuffix + ofe,
                          (payload.value & 511)));
            case InterpreterFormatType.DEC:
              return
                      (ofs + System.Convert.ToString(
                          (payload.value & 511)) + ofe);
            case InterpreterFormatType.BIN:
              return
                      (ofs + BinPrefix + System.Convert.ToString(
                          (payload.value & 511), 2) + BinSuffix + ofe);

            case InterpreterFormatType.ASCII:
              return
                      (ofs + ASCII_table[(byte)(payload.value &
                          255)] + ofe);
          }
          return
                  "INTERPRETER ERROR";
        }
    }
}
