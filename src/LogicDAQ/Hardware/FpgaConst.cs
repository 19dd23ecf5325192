/*
 * Groups the numeric codes used to talk to the FPGA by purpose. These cover register addresses, PG
 * and RAM command codes with their sub-modes, clock divider sources and reload values, control and
 * status bit masks, trigger conditions and selector codes. Everything except the two RAM size
 * fields is a compile-time constant.
 */
using System;

namespace LogicDAQ.Hardware
{
  class FpgaConst
  {
    /// <summary>
    /// These two are mutable static fields, not constants. 262144 is 2^18.
    /// </summary>
    public static int MinExtRamSize = 262144;
    public static int MaxIntRamSize = 1024;

    /// <summary>
    /// Edge codes 0 and 1 are separate from the Trigger edge codes, where rising is 0x02 and
    /// falling is 0x01.
    /// </summary>
    public const byte EdgeRising = 0;
    public const byte EdgeFalling = 1;

    internal static class PG
    {
      public const byte Reset = 0x00;
      public const byte WriteRead = 0x01;
      public const byte Internal = 0x02;
      public const byte External = 0x03;

      internal static class SUB
      {
        public const byte ModePg0 = 0x00;
        public const byte ModePg1 = 0x01;
        public const byte ModePg2 = 0x02;
        public const byte ModePg3 = 0x03;
      }
    }
    /// <summary>
    /// Unlike the other command groups, the RAM command codes are typed int, not byte.
    /// </summary>
    internal static class RAM
    {
      public const int Reset = 0x00;
      public const int PcWrite = 0x01;
      public const int PcRead = 0x02;
      public const int SigWrite0 = 0x03;
      public const int SigWrite1 = 0x04;
      public const int SigWrite2 = 0x05;

      internal static class SUB
      {
        public const byte SubModeRam0 = 0x00;
        public const byte SubModeRam1 = 0x01;
        public const byte SubModeRam2 = 0x02;
        public const byte SubModeRam3 = 0x03;
      }
    }

    /// <summary>
    /// Clock source selectors, numbered 0 through 8.
    /// </summary>
    internal static class Divider
    {
      public const byte Internal = 0x0;
      public const byte ExtPosEdge = 0x1;
      public const byte ExtNegEdge = 0x2;
      public const byte ExtTrigOut = 0x3;
      public const byte ExtPostTrigOut = 0x4;
      public const byte ExtTrigIn = 0x5;
      public const byte ExtGen = 0x6;
      public const byte ExtGen100 = 0x7;
      public const byte External = 0x8;

      /// <summary>
      /// Each value n matches 100 MHz / (n + 1): 0 gives 100 MHz, 99 gives 1 MHz, and 999999 gives
      /// 100 Hz. F200MHz = -1 falls outside that formula.
      /// </summary>
      internal static class Const
      {
        public const int F200MHz = -1;
        public const int F100MHz = 0;
        public const int F50MHz = 1;
        public const int F20MHz = 4;
        public const int F10MHz = 9;
        public const int F5MHz = 19;
        public const int F2MHz = 49;
        public const int F1MHz = 99;
        public const int F500kHz = 199;
        public const int F200kHz = 499;
        public const int F100kHz = 999;
        public const int F50kHz = 1999;
        public const int F20kHz = 4999;
        public const int F10kHz = 9999;
        public const int F5kHz = 19999;
        public const int F2kHz = 49999;
        public const int F1kHz = 99999;
        public const int F500Hz = 199999;
        public const int F200Hz = 499999;
        public const int F100Hz = 999999;
      }
    }

    /// <summary>
    /// Single-bit flags, so they can be ORed together into one control byte.
    /// </summary>
    internal static class Control
    {
      public const byte RUN = 0x01;
      public const byte PATGEN = 0x02;
      public const byte LOGGER = 0x04;
    }

    /// <summary>
    /// Each status condition occupies its own bit of one status byte, from 0x01 to 0x80.
    /// </summary>
    internal static class Status
    {
      public const byte PreTrig = 0x01;
      public const byte Trig0 = 0x02;
      public const byte Trig1 = 0x04;
      public const byte PostTrig = 0x08;
      public const byte DelayTrig = 0x10;
      public const byte ExtTrig = 0x20;
      public const byte LoggerToggle = 0x40;
      public const byte LoggerError = 0x80;
    }

    /// <summary>
    /// The three pattern-AND codes are Pattern ORed with the edge code: 0x04 | 0x01 = 0x05 and 0x04
    /// | 0x03 = 0x07. The pattern-OR codes are separate values from 0x08 to 0x0A.
    /// </summary>
    internal static class Trigger
    {
      public const byte FallingEdge = 0x01;
      public const byte RisingEdge = 0x02;
      public const byte AnyEdge = 0x03;
      public const byte Pattern = 0x04;
      public const byte PatternAndFallingEdge = 0x05;
      public const byte PatternAndRisingEdge = 0x06;
      public const byte PatternAndAnyEdge = 0x07;
      public const byte PatternOrFallingEdge = 0x08;
      public const byte PatternOrRisingEdge = 0x09;
      public const byte PatternOrAnyEdge = 0x0A;
      public const byte Single = 0x0C;
      public const byte External = 0x0D;
      public const byte AnalogARising = 0x0E;
      public const byte AnalogAFalling = 0x0F;
      public const byte AnalogBRising = 0x10;
      public const byte AnalogBFalling = 0x11;
    }

    internal static class Selector
    {
      public const byte S1 = 0x00;
      public const byte S2 = 0x01;
      public const byte S1S2 = 0x02;
      public const byte S1OrS2 = 0x03;
    }

    /// <summary>
    /// Thirty-two consecutive register addresses, from 0x00 to 0x1F.
    /// </summary>
    internal static class Address
    {
      public const byte CS_STATUS = 0x0;
      public const byte CS_RUN = 0x1;
      public const byte CS_CLR = 0x2;
      public const byte CS_THRESHOLD = 0x3;
      public const byte CS_SIZE = 0x4;
      public const byte CS_DIV0 = 0x5;
      public const byte CS_DIV1 = 0x6;
      public const byte CS_DSETUP = 0x7;
      public const byte CS_RAM = 0x8;
      public const byte CS_IRAM0 = 0x9;
      public const byte CS_IRAM1 = 0xA;
      public const byte CS_SELECTOR = 0xB;
      public const byte CS_CONDITION0 = 0xC;
      public const byte CS_CONDITION1 = 0xD;
      public const byte CS_POST_TRIG = 0xE;
      public const byte CS_DELAY = 0xF;
      public const byte CS_PATTERN0 = 0x10;
      public const byte CS_PATTERN1 = 0x11;
      public const byte CS_MASK0 = 0x12;
      public const byte CS_MASK1 = 0x13;
      public const byte CS_WIDTH0 = 0x14;
      public const byte CS_WIDTH1 = 0x15;
      public const byte CS_EDGE0 = 0x16;
      public const byte CS_EDGE1 = 0x17;
      public const byte CS_ESKIP0 = 0x18;
      public const byte CS_ESKIP1 = 0x19;
      public const byte CS_SPACE = 0x1A;
      public const byte CS_GAIN = 0x1B;
      public const byte CS_TEST = 0x1C;
      public const byte CS_ANALOG0 = 0x1D;
      public const byte CS_ANALOG1 = 0x1E;
      public const byte CS_ADDRESS = 0x1F;
    }
  }
}
