namespace LogicDAQ.Hardware
{
  /// <summary>
  /// How the two trigger levels combine; the value goes to the selector register as it is.
  /// </summary>
  internal enum InterLevelConditionType
  {
    Level1_TRIG = FpgaConst.Selector.S1,
    Level2_TRIG = FpgaConst.Selector.S2,
    L1_THEN_L2_TRIG = FpgaConst.Selector.S1S2,
    L1_OR_L2_TRIG = FpgaConst.Selector.S1OrS2
  }

  /// <summary>
  /// Noise rejection of the analog trigger, packed from bit 8 of the analog trigger word.
  /// </summary>
  internal static class NoiseRejectionHistereze
  {
    public const int OffValue = 0;
    public const int LowValue = 1;
    public const int MediumValue = 2;
    public const int HighValue = 3;
  }

  /// <summary>
  /// Function of the AUX pin; the value goes to the divider setup register as it is.
  /// </summary>
  internal enum PinAuxSourceType
  {
    Off = FpgaConst.Divider.Internal,
    TrigOut = FpgaConst.Divider.ExtTrigOut,
    BufferFull = FpgaConst.Divider.ExtPostTrigOut,
    GenOut = FpgaConst.Divider.ExtGen
  }

  /// <summary>
  /// Input threshold byte of the threshold register, as the member names give it.
  /// </summary>
  internal enum DigitalInputTresholdType
  {
    TRESHOLD_O = 0,
    TRESHOLD_9V_T95 = 95,
    TRESHOLD_15V_T150 = 150,
    TRESHOLD_19V_T190 = 190
  }

  /// <summary>
  /// Output threshold byte of the threshold register, as the member names give it.
  /// </summary>
  internal enum DigitalOutputTresholdType
  {
    TRESHOLD_O_T165 = 165,
    TRESHOLD_O_T215 = 215
  }

  /// <summary>
  /// Analog input coupling, in the order of the coupling list.
  /// </summary>
  internal enum ChannelCouplingType
  {
    DC,
    AC,
    GND
  }

  /// <summary>
  /// Analog probe ratio, in the order of the probe list.
  /// </summary>
  internal enum ChannelProbeType
  {
    CH_PROBE_1,
    CH_PROBE_10,
    CH_PROBE_100
  }

  /// <summary>
  /// Work-mode bits of the channel display sets: Analog is bit 1, Both adds the digital bit 2.
  /// </summary>
  internal enum ChannelCountType
  {
    Analog = 1,
    Both = 3
  }
}
