/*
 * Drives one FPGA-based acquisition device over the usbFX2 link. It offers the option lists and
 * default values that callers choose settings from, turns a chosen OptionBag into the typed
 * DecodedOptions tree, writes that tree into device registers, and reads captured RAM back into
 * Measure objects. DecodeOptions must run before SetCaptureParameters, and SetCaptureParameters
 * before StartCaptureInternal, because the register writes read only the decoded fields and never
 * the bag. CaptureWorker_DoWork runs on a BackgroundWorker and takes one of three paths: a polled
 * capture that waits for the trigger and then reads RAM, a logger that streams half-RAM buffers
 * into a file closed by a fixed trailer, or a demo loop used when usbFX2 is null. The worker holds
 * the usbFX2 object's monitor for the whole of a real capture, takes oplocker around the
 * trigger-level request fields, and locks currentLoggerState for each update it shares with other
 * threads.
 */
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.Resources;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

// The oscilloscope and mixed-signal modules drive the same FPGA family through a subclass.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ScopeDAQ")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ScopeLogicDAQ")]

namespace LogicDAQ.Hardware
{
    /// <summary>
    /// Members used here but not declared, such as usbFX2, oplocker, captureWorker,
    /// currentLoggerState, History, BufferSize and the trigger-level request fields, come from
    /// HardwareBase. The DecodedOptions instance given to the base constructor is the one state
    /// object that every decode, register write and conversion below reads and writes.
    /// </summary>
    internal class Hardware : HardwareBase
    {
        /// <summary>
        /// this is magic constant for Hardware
        /// </summary>
        private const int HardwareType = 3;

        /// <summary>
        /// this is magic constant for Hardware
        /// </summary>
        private const bool FPGAPresentInHardware = true;

        /// <summary>
        /// max count of digital channels
        /// </summary>
        private const int DigitalChannelsMaxCount = 32;

        /// <summary>
        /// max count of analog channels
        /// </summary>
        private const int AnalogChannelsMaxCount = 2;

        /// <summary>
        /// max count of PatternGenerator channels
        /// </summary>
        private const int PGChannelsMaxCount = 32;

        /// <summary>
        /// this is magic constant for Hardware
        /// </summary>
        private const int LevelsMaxCount = 2;

        /// <summary>
        /// this is magic constant for Hardware demo procedure
        /// </summary>
        private const int DemoSteps = 6;

        /// <summary>
        /// this is magic constant for Hardware demo procedure
        /// </summary>
        private const int DemoTime = 600;

        /// <summary>
        /// AUX pulse count factor (0.2G times the requested value)
        /// </summary>
        private const double AUXDividerResolutionFactor = 5.0e-9;

        /// <summary>
        /// The first tuple of each entry holds the rate in Hz and the divider reload that
        /// SetDividerFrequency stores as InternalReload and SetCaptureParameters writes to CS_DIV0.
        /// From 100 MHz down the reload equals 100 MHz / rate − 1, so 10 MHz gives 9 and 100 Hz
        /// gives 999999, while 400 and 200 MHz also use 0. The AUX entry has rate 0, which makes
        /// the logger take its sample rate from GIFValue instead.
        /// </summary>
        private static readonly OptionItem[] SamplingRates = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkSamplingRates,10,new Tuple<string,string>("400","MHz"),new Tuple<int,int>(400000000,0),0),
            new OptionItem(OptionListKey.olkSamplingRates,20,new Tuple<string,string>("200","MHz"),new Tuple<int,int>(200000000,0),1),
            new OptionItem(OptionListKey.olkSamplingRates,30,new Tuple<string,string>("100","MHz"),new Tuple<int,int>(100000000,0),1),
            new OptionItem(OptionListKey.olkSamplingRates,40,new Tuple<string,string>("50","MHz"),new Tuple<int,int>(50000000,1),1),
            new OptionItem(OptionListKey.olkSamplingRates,50,new Tuple<string,string>("20","MHz"),new Tuple<int,int>(20000000,4),1),
            new OptionItem(OptionListKey.olkSamplingRates,60,new Tuple<string,string>("10","MHz"),new Tuple<int,int>(10000000,9),1),
            new OptionItem(OptionListKey.olkSamplingRates,70,new Tuple<string,string>("5","MHz"),new Tuple<int,int>(5000000,19),1),
            new OptionItem(OptionListKey.olkSamplingRates,80,new Tuple<string,string>("2","MHz"),new Tuple<int,int>(2000000,49),1),
            new OptionItem(OptionListKey.olkSamplingRates,90,new Tuple<string,string>("1","MHz"),new Tuple<int,int>(1000000,99),1),
            new OptionItem(OptionListKey.olkSamplingRates,100,new Tuple<string,string>("500","kHz"),new Tuple<int,int>(500000,199),1),
            new OptionItem(OptionListKey.olkSamplingRates,110,new Tuple<string,string>("200","kHz"),new Tuple<int,int>(200000,499),1),
            new OptionItem(OptionListKey.olkSamplingRates,120,new Tuple<string,string>("100","kHz"),new Tuple<int,int>(100000,999),1),
            new OptionItem(OptionListKey.olkSamplingRates,130,new Tuple<string,string>("50","kHz"),new Tuple<int,int>(50000,1999),1),
            new OptionItem(OptionListKey.olkSamplingRates,140,new Tuple<string,string>("20","kHz"),new Tuple<int,int>(20000,4999),1),
            new OptionItem(OptionListKey.olkSamplingRates,150,new Tuple<string,string>("10","kHz"),new Tuple<int,int>(10000,9999),1),
            new OptionItem(OptionListKey.olkSamplingRates,160,new Tuple<string,string>("5","kHz"),new Tuple<int,int>(5000,19999),1),
            new OptionItem(OptionListKey.olkSamplingRates,170,new Tuple<string,string>("2","kHz"),new Tuple<int,int>(2000,49999),1),
            new OptionItem(OptionListKey.olkSamplingRates,180,new Tuple<string,string>("1","kHz"),new Tuple<int,int>(1000,99999),1),
            new OptionItem(OptionListKey.olkSamplingRates,190,new Tuple<string,string>("500","Hz"),new Tuple<int,int>(500,199999),1),
            new OptionItem(OptionListKey.olkSamplingRates,200,new Tuple<string,string>("200","Hz"),new Tuple<int,int>(200,499999),1),
            new OptionItem(OptionListKey.olkSamplingRates,210,new Tuple<string,string>("100","Hz"),new Tuple<int,int>(100,999999),1),
            new OptionItem(OptionListKey.olkSamplingRates,220,new Tuple<string,string>("","AUX"),new Tuple<int,int>(0,0),1)
        };

        /// <summary>
        /// Values are GeneralModeType casts. SetGeneralMode keeps REPEAT and SINGLE and turns
        /// anything else into AUTO; the capture loop forces triggers in AUTO, stops after one
        /// measure in SINGLE, and the demo loop waits for a force-trigger request in REPEAT.
        /// </summary>
        private static readonly OptionItem[] CaptureMode = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkCaptureMode,10,Strings.TabOptionsTxtGeneralModeAuto,(int)GeneralModeType.GENERALMODE_AUTO),
            new OptionItem(OptionListKey.olkCaptureMode,20,Strings.TabOptionsTxtGeneralModeSingle,(int)GeneralModeType.GENERALMODE_SINGLE),
            new OptionItem(OptionListKey.olkCaptureMode,30,Strings.TabOptionsTxtGeneralModeRepeat,(int)GeneralModeType.GENERALMODE_REPEAT)
        };

        /// <summary>
        /// The last argument of each entry is a ChannelCountType: only the XY entry uses Both, and
        /// all the others use Analog.
        /// </summary>
        private static readonly OptionItem[] ChannelDisplaySets = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelDisplaySet,10,"A & B",(int)ChannelDisplaySetType.Both,(int)ChannelCountType.Analog),
            new OptionItem(OptionListKey.olkChannelDisplaySet,20,"A",(int)ChannelDisplaySetType.A,(int)ChannelCountType.Analog),
            new OptionItem(OptionListKey.olkChannelDisplaySet,30,"B",(int)ChannelDisplaySetType.B,(int)ChannelCountType.Analog),
            new OptionItem(OptionListKey.olkChannelDisplaySet,40,"A + B",(int)ChannelDisplaySetType.Sum,(int)ChannelCountType.Analog),
            new OptionItem(OptionListKey.olkChannelDisplaySet,50,"B + A",(int)ChannelDisplaySetType.Diff,(int)ChannelCountType.Analog),
            new OptionItem(OptionListKey.olkChannelDisplaySet,60,"A = f(B)",(int)ChannelDisplaySetType.XY,(int)ChannelCountType.Both)
        };

        private static readonly OptionItem[] FftChannelDisplaySets = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkFftChannelDisplaySet,10,"A & B",(int)ChannelDisplaySetType.Both),
            new OptionItem(OptionListKey.olkFftChannelDisplaySet,20,"A",(int)ChannelDisplaySetType.A),
            new OptionItem(OptionListKey.olkFftChannelDisplaySet,30,"B",(int)ChannelDisplaySetType.B)
        };

        /// <summary>
        /// The chosen value is stored unchanged by SetInterLevelCondition in
        /// trigger.digital.InterLevelMode, which SetCaptureParameters then writes to CS_SELECTOR.
        /// </summary>
        private static readonly OptionItem[] InterLevelCondition = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkInterLevelCondition,10,"Level 1",(int)InterLevelConditionType.Level1_TRIG),
            new OptionItem(OptionListKey.olkInterLevelCondition,20,"Level 2",(int)InterLevelConditionType.Level2_TRIG),
            new OptionItem(OptionListKey.olkInterLevelCondition,30,"Level 1 OR Level 2",(int)InterLevelConditionType.L1_OR_L2_TRIG),
            new OptionItem(OptionListKey.olkInterLevelCondition,40,"Level 1 THEN Level 2",(int)InterLevelConditionType.L1_THEN_L2_TRIG)
        };

        /// <summary>
        /// The chosen value becomes trigger.analog.channel[n].Histereze in SetAnalogHistereze.
        /// SetCaptureParameters then places it at bit 8 and up of that channel's CS_ANALOG word,
        /// above the 8-bit trigger level.
        /// </summary>
        private static readonly OptionItem[] NoiseRejection = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkNoiseRejection,10,new Tuple<string,string>("Off",""),NoiseRejectionHistereze.OffValue),
            new OptionItem(OptionListKey.olkNoiseRejection,20,new Tuple<string,string>("Low","3%"),NoiseRejectionHistereze.LowValue),
            new OptionItem(OptionListKey.olkNoiseRejection,30,new Tuple<string,string>("Medium","5%"),NoiseRejectionHistereze.MediumValue),
            new OptionItem(OptionListKey.olkNoiseRejection,40,new Tuple<string,string>("High","10%"),NoiseRejectionHistereze.HighValue)
        };

        /// <summary>
        /// The chosen value is stored as divider.Mode by SetDividerMode and written to CS_DSETUP by
        /// SetCaptureParameters.
        /// </summary>
        private static readonly OptionItem[] PinAux = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkPinAuxConnection,10,"Off",(int)PinAuxSourceType.Off),
            new OptionItem(OptionListKey.olkPinAuxConnection,20,"Trigger output",(int)PinAuxSourceType.TrigOut),
            new OptionItem(OptionListKey.olkPinAuxConnection,30,"Buffer full",(int)PinAuxSourceType.BufferFull),
            new OptionItem(OptionListKey.olkPinAuxConnection,40,"Generator output",(int)PinAuxSourceType.GenOut)
        };

        /// <summary>
        /// None of the four labels names an analog channel, and the order keys start at 30.
        /// SetDeviceMode, SetModeForExtRam, MeasureInit and ConvertBuffer still have branches for
        /// the analog DeviceModeType values.
        /// </summary>
        private static readonly OptionItem[] DeviceMode = new OptionItem[]
        {
           new OptionItem(OptionListKey.olkDeviceMode,30,"Digital 32ch, 1xRam size, max 200MHz",DeviceModeType.dmtBasicAx0Dx32Rx1,1),
           new OptionItem(OptionListKey.olkDeviceMode,40,"Digital 16ch, 2xRam size, max 400MHz",DeviceModeType.dmtStandardAx0Dx16Rx2,2),
           new OptionItem(OptionListKey.olkDeviceMode,50,"PG 16ch, digital 16ch, 1xRam size, max 200MHz",DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1,0),
           new OptionItem(OptionListKey.olkDeviceMode,60,"PG 32ch, 1xRam size, max 200MHz",DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1,0)
        };

        /// <summary>
        /// The chosen value is packed by SetDigitalInOutTreshold into the sense fields of
        /// trigger.digital.Tresholds, which goes to CS_THRESHOLD.
        /// </summary>
        private static readonly OptionItem[] DigitalInputTreshold = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkDigitalInputTreshold,10,"3.0 V",DigitalInputTresholdType.TRESHOLD_19V_T190),
            new OptionItem(OptionListKey.olkDigitalInputTreshold,20,"2.5 V",DigitalInputTresholdType.TRESHOLD_15V_T150),
            new OptionItem(OptionListKey.olkDigitalInputTreshold,30,"1.8 V",DigitalInputTresholdType.TRESHOLD_9V_T95),
            new OptionItem(OptionListKey.olkDigitalInputTreshold,40,"1.2 V",DigitalInputTresholdType.TRESHOLD_O)
        };

        /// <summary>
        /// The chosen value is packed by SetDigitalInOutTreshold into bits 8 to 15 of
        /// trigger.digital.Tresholds.
        /// </summary>
        private static readonly OptionItem[] DigitalOutputTreshold = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkDigitalOutputTreshold,10,"3.3 V",DigitalOutputTresholdType.TRESHOLD_O_T215),
            new OptionItem(OptionListKey.olkDigitalOutputTreshold,20,"2.5 V",DigitalOutputTresholdType.TRESHOLD_O_T165)
        };

        /// <summary>
        /// SetTriggerLevelCondition maps each entry to one FpgaConst.Trigger code per level. The
        /// two analog entries also choose trigger.analog.Source, with 0 for channel A and 1 for
        /// channel B.
        /// </summary>
        private static readonly OptionItem[] LevelCondition = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkLevelCondition,10,"Edge",LevelConditionType.Edge,1),
            new OptionItem(OptionListKey.olkLevelCondition,20,"Pattern",LevelConditionType.Pattern,1),
            new OptionItem(OptionListKey.olkLevelCondition,30,"Edge AND Pattern",LevelConditionType.EdgeAndPattern,1),
            new OptionItem(OptionListKey.olkLevelCondition,40,"Edge OR Pattern",LevelConditionType.EdgeOrPattern,1),
            new OptionItem(OptionListKey.olkLevelCondition,50,"Analog Level A",LevelConditionType.AnalogA_TRIG,2),
            new OptionItem(OptionListKey.olkLevelCondition,60,"Analog Level B",LevelConditionType.AnalogB_TRIG,2)
        };

        /// <summary>
        /// Values are nanoseconds per step, as the labels show. SetPGOptions turns value v into
        /// divider v / 5 − 1, so 5 gives 0, 100 gives 19 and 100000000 gives 19999999.
        /// </summary>
        private static readonly OptionItem[] PGResolution = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkPGResolution,10,"5ns",5),
            new OptionItem(OptionListKey.olkPGResolution,10,"10ns",10),
            new OptionItem(OptionListKey.olkPGResolution,20,"20ns",20),
            new OptionItem(OptionListKey.olkPGResolution,30,"50ns",50),
            new OptionItem(OptionListKey.olkPGResolution,40,"100ns",100),
            new OptionItem(OptionListKey.olkPGResolution,50,"200ns",200),
            new OptionItem(OptionListKey.olkPGResolution,60,"500ns",500),
            new OptionItem(OptionListKey.olkPGResolution,70,"1µs",1000),
            new OptionItem(OptionListKey.olkPGResolution,80,"2µs",2000),
            new OptionItem(OptionListKey.olkPGResolution,90,"5µs",5000),
            new OptionItem(OptionListKey.olkPGResolution,100,"10µs",10000),
            new OptionItem(OptionListKey.olkPGResolution,110,"20µs",20000),
            new OptionItem(OptionListKey.olkPGResolution,120,"50µs",50000),
            new OptionItem(OptionListKey.olkPGResolution,130,"100µs",100000),
            new OptionItem(OptionListKey.olkPGResolution,140,"200µs",200000),
            new OptionItem(OptionListKey.olkPGResolution,150,"500µs",500000),
            new OptionItem(OptionListKey.olkPGResolution,160,"1ms",1000000),
            new OptionItem(OptionListKey.olkPGResolution,170,"2ms",2000000),
            new OptionItem(OptionListKey.olkPGResolution,180,"5ms",5000000),
            new OptionItem(OptionListKey.olkPGResolution,190,"10ms",10000000),
            new OptionItem(OptionListKey.olkPGResolution,200,"20ms",20000000),
            new OptionItem(OptionListKey.olkPGResolution,210,"50ms",50000000),
            new OptionItem(OptionListKey.olkPGResolution,220,"100ms",100000000)
        };

        /// <summary>
        /// SetAnalogChannel turns each gain into a divider flag, a PWM value and a range. 50, 100
        /// and 200 mV run with DIV false, and 500 mV, 1 V and 2 V run with DIV true. Within each
        /// group PWM is 51, 102 or 204, and Range runs 500, 1000, 2000, 5000, 10000 and 20000 from
        /// 50 mV upward.
        /// </summary>
        private static readonly OptionItem[] ChannelGain = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelGain,10,new Tuple<string,string>("2","V"),ChannelGainType.CH_GAIN_2V), 
            new OptionItem(OptionListKey.olkChannelGain,20,new Tuple<string,string>("1","V"),ChannelGainType.CH_GAIN_1V), 
            new OptionItem(OptionListKey.olkChannelGain,30,new Tuple<string,string>("500","mV"),ChannelGainType.CH_GAIN_500mV), 
            new OptionItem(OptionListKey.olkChannelGain,40,new Tuple<string,string>("200","mV"),ChannelGainType.CH_GAIN_200mV), 
            new OptionItem(OptionListKey.olkChannelGain,50,new Tuple<string,string>("100","mV"),ChannelGainType.CH_GAIN_100mV), 
            new OptionItem(OptionListKey.olkChannelGain,60,new Tuple<string,string>("50","mV"),ChannelGainType.CH_GAIN_50mV) 
        };

        /// <summary>
        /// SetAnalogChannel only checks whether the choice is AC, so DC and GND both leave ACDC
        /// false.
        /// </summary>
        private static readonly OptionItem[] ChannelCoupling = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelCoupling,10,"DC",ChannelCouplingType.DC),
            new OptionItem(OptionListKey.olkChannelCoupling,20,"AC",ChannelCouplingType.AC),
            new OptionItem(OptionListKey.olkChannelCoupling,30,"GND",ChannelCouplingType.GND)
        };

        /// <summary>
        /// SetTriggerLevelCondition reads the chosen value as a byte and compares it with
        /// FpgaConst.EdgeFalling. Any other value gives the rising-edge analog trigger.
        /// </summary>
        private static readonly OptionItem[] ChannelEdge = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelEdge,10,"Rising",FpgaConst.EdgeRising),
            new OptionItem(OptionListKey.olkChannelEdge,20,"Falling",FpgaConst.EdgeFalling)
        };

        /// <summary>
        /// FFT lengths of the analog modes, as VibroDAQ's list: the mask grows as the length falls
        /// (0 for 16384, then 1, 3, 7, 15 and 31), so a buffer size hides the longer ones.
        /// </summary>
        private static readonly OptionItem[] FftBufLengths = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkFftBufLengths,10,"256",256,31),
            new OptionItem(OptionListKey.olkFftBufLengths,20,"512",512,31),
            new OptionItem(OptionListKey.olkFftBufLengths,30,"1 024",1024,15),
            new OptionItem(OptionListKey.olkFftBufLengths,40,"2 048",2048,7),
            new OptionItem(OptionListKey.olkFftBufLengths,50,"4 096",4096,3),
            new OptionItem(OptionListKey.olkFftBufLengths,60,"8 192",8192,1),
            new OptionItem(OptionListKey.olkFftBufLengths,70,"16 384",16384,0)
        };

        /// <summary>
        /// Stored per channel as trigger.analog.channel[n].Probe by SetAnalogChannel and compared
        /// there for change detection.
        /// </summary>
        private static readonly OptionItem[] ChannelProbe = new OptionItem[]
        {
            new OptionItem(OptionListKey.olkChannelProbe,10,"1:1",(int)ChannelProbeType.CH_PROBE_1),
            new OptionItem(OptionListKey.olkChannelProbe,20,"1:10",(int)ChannelProbeType.CH_PROBE_10),
            new OptionItem(OptionListKey.olkChannelProbe,30,"1:100",(int)ChannelProbeType.CH_PROBE_100)
        };

        /// <summary>
        /// These texts are read from the localized resources once, when the class is initialized,
        /// so a later change of UI culture does not reach them.
        /// </summary>
        private static readonly String Message_CyUSBError = Strings.HardwareMessageOperation_CyUSBError;
        private static readonly String Message_usbFX2Error = Strings.HardwareMessageOperation_usbFX2Error;
        private static readonly String Message_FPGAnoFileError = Strings.HardwareMessageOperation_FPGAnoFileError;
        private static readonly String Message_FPGAInitError = Strings.HardwareMessageOperation_FPGAInitError;

        /// <summary>
        /// Clock divider settings. Mode comes from PinAux and goes to CS_DSETUP. InternalReload
        /// comes from the sampling-rate list and goes to CS_DIV0. ExternalReload, half the AUX
        /// period in 5 ns steps, goes to CS_DIV1.
        /// </summary>
        internal class Divider
        {
            internal int Mode;
            internal int InternalReload;
            internal int ExternalReload;
        }

        /// <summary>
        /// Capture memory settings. Size is the word count taken from BufferSize. Mode and SubMode
        /// form the low bits of the control word at address 0. ExtBuffer receives the words read
        /// back. StopPosition keeps the raw value read from the device, mode bits included, for
        /// ConvertBuffer to split.
        /// </summary>
        internal class RAM
        {
            internal int Size;
            internal int Mode;
            internal int SubMode;
            internal int[] ExtBuffer;
            internal int StopPosition;
        }

        /// <summary>
        /// Pattern generator settings, filled by SetModeForExtRam and then SetPGOptions. IntBuffer
        /// and SequenceLenght feed WriteInternalRAM, divider is written to address 10, and Mode and
        /// SubMode sit at bits 6 and 9 of the control word.
        /// </summary>
        internal class PG
        {
            internal int[] IntBuffer;
            internal int divider;
            internal int SequenceLenght;
            internal bool AutoLenght;
            internal int Mode;
            internal int SubMode = 2;
        }

        /// <summary>
        /// Decoded trigger settings. Delay, Space and PostTriggerValue go to CS_DELAY, CS_SPACE and
        /// CS_POST_TRIG, and each two-element array holds one entry per trigger level, index 0 for
        /// level 1 and index 1 for level 2.
        /// </summary>
        internal class Trigger
        {
            /// <summary>
            /// Digital trigger state. Tresholds is the packed word for CS_THRESHOLD, InterLevelMode
            /// is the CS_SELECTOR value, and pattern and edge hold one entry per level.
            /// </summary>
            internal class Digital
            {
                internal class Pattern
                {
                    /// <summary>
                    /// Value and Mask are bit sets in which bit n belongs to digital channel n;
                    /// SetTriggerLevelCondition builds them, and Width goes to CS_WIDTH0 or
                    /// CS_WIDTH1.
                    /// </summary>
                    internal int Value;
                    internal int Mask;
                    internal int Width;
                }

                internal class Edge
                {
                    /// <summary>
                    /// Channel is the index of the channel whose edge is watched, SkipValue is the
                    /// LevelEdgesToSkip count, and Type is the DigitalChannelEdgeType value.
                    /// </summary>
                    internal int Channel;
                    internal int SkipValue;
                    internal int Type;
                }
                internal int Tresholds;
                internal int InterLevelMode;
                internal Pattern[] pattern = { new Pattern(), new Pattern() };
                internal Edge[] edge = { new Edge(), new Edge() };
            }

            internal class Mode
            {
                /// <summary>
                /// The FpgaConst.Trigger code for one level. It is written to CS_CONDITION0 or
                /// CS_CONDITION1 and written again by ForceTriggerInternal.
                /// </summary>
                internal int Value;
            }

            internal class Analog
            {
                /// <summary>
                /// Per analog channel: ACDC true means AC coupling. DIV and PwmGain follow the gain
                /// and are sent in CS_GAIN, DIV inverted. Range scales trigger levels and samples.
                /// Level is the 0 to 255 trigger level, and Histereze is the noise-rejection value.
                /// </summary>
                internal class Channel
                {
                    internal bool ACDC;
                    internal bool DIV;
                    internal int PwmGain;
                    internal int Range;
                    internal int Probe;
                    internal int Level;
                    internal int Histereze;
                }
                /// <summary>
                /// 0 or 1: the analog channel whose Range scales both trigger levels. It is written
                /// at bit 12 of both CS_ANALOG words.
                /// </summary>
                internal int Source;
                internal Channel[] channel = { new Channel(), new Channel() };
            }

            /// <summary>
            /// Delay is the TriggerDelayValue divided by 10, Space is the InterlevelDelayValue
            /// divided by 5, and PostTriggerValue is an even sample count taken from
            /// PostTriggerPercent.
            /// </summary>
            internal uint Delay;
            internal int PostTriggerValue;
            internal uint Space;
            internal Digital digital = new Digital();
            internal Analog analog = new Analog();
            internal Mode[] mode = { new Mode(), new Mode() };

            /// <summary>
            /// conversion ns offset -> value*5ns offset 
            /// Offset[devicemode,samplingrate]
            /// </summary>
            internal static sbyte[,] Offset = new sbyte[,]
            {
                //Slow
                {0 , -19,  -9,  -9,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  0 ,  0 ,  0 ,  0 ,  0 ,  0},
                //Fast
                {-46, -19, -10,  -9,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  0 ,  0 ,  0 ,  0 ,  0 ,  0},
                //Slow with PG
                { 0 , -19, -10,  -9,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  0 ,  0 ,  0 ,  0 ,  0 ,  0},
                //PG only
                { 0 , -19, -10,  -9,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  -8,  0 ,  0 ,  0 ,  0 ,  0 ,  0},
           };
        }

        /// <summary>
        /// Logger settings copied from the bag by SetLoggerOptions.
        /// MeasurementLoggedCaptureInternal reads them once at start, and a 0 in LogMaxTime,
        /// LogMaxFileLen or LogRefreshGap turns that check off.
        /// </summary>
        internal class Logger
        {
            internal bool LogStopOnError;
            internal bool LogFFTDisable;
            internal int LogMaxTime;
            internal int LogMaxFileLen;
            internal int LogRefreshGap;
            internal String LogFileName;
        }

        /// <summary>
        /// Root of the decoded state. Mode holds a GeneralModeType and DeviceMode a DeviceModeType
        /// value. IsPG adds the PATGEN bit in StartCaptureInternal, IsLogger adds the LOGGER bit,
        /// and IsDemo is true whenever usbFX2 was null at the last decode.
        /// </summary>
        internal class DecodedOptions
        {
            internal int Mode;
            internal int DeviceMode;
            internal bool IsPG;
            internal bool IsLogger;
            internal bool IsBeeper;
            internal bool IsDemo;
            internal Divider divider = new Divider();
            internal RAM ram = new RAM();
            internal Trigger trigger = new Trigger();
            internal PG pg = new PG();
            internal Logger lg = new Logger();
            internal int[] FftWindow = new int[AnalogChannelsMaxCount];
        }

        /// <summary>
        /// store previous test results
        /// </summary>
        private string TestResults;

        /// <summary>
        /// The DecodedOptions created here is handed to the base class and read back through
        /// DecodedHardwareOptions, so every decode and register write shares that one instance.
        /// </summary>
        internal Hardware(DeviceInfo dinf) : base(dinf, new DecodedOptions()) { }

        // public properties

        /// <summary>
        /// access typed options
        /// </summary>
        private DecodedOptions DecodedHardwareOptions
        {
            get
            {
                // The as-cast gives null if the base class holds another type. Every use below
                // dereferences the result, so the object passed in the constructor must stay in
                // place.
                return baseDecodedHardwareOptions as DecodedOptions;
            }
        }

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mSamplingRates;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mCaptureMode;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mChannelDisplaySets;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mFftChannelDisplaySets;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mInterLevelCondition;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mNoiseRejection;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mPinAux;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mDeviceMode;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mDigitalInputTreshold;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mDigitalOutputTreshold;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mLevelCondition;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mPGResolution;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mChannelGain;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mChannelCoupling;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mChannelEdge;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mChannelProbe;

        /// <summary>
        /// easy access to OptionList with localization
        /// </summary>
        private OptionList mFftBufLengths;

        /// <summary>
        /// retrieve constant parameters
        /// </summary>
        public override object GetOption(OptionKey ok, object arg)
        {
            // Returns constants and small lookups keyed by OptionKey, each boxed as object.
            // Callers must cast to the type a case returns: int for most keys, bool for
            // okFPGAPresent, double for the AUX factor and string for okOptionsText. Keys without
            // a case give null.
            switch (ok)
            {
                case OptionKey.okMaxBufferSize:
                    // Convert.ToByte turns a null arg into 0 and throws OverflowException outside
                    // 0 to 255. Within range, 0 and every byte above 3 fall to the 256 × 1024
                    // default.
                    byte sz = Convert.ToByte(arg);
                    switch (sz)
                    {
                        case 1:
                            return 512 * 1024;
                        case 2:
                            return 1024 * 1024;
                        case 3:
                            return 2048 * 1024;
                        default:
                            return 256 * 1024;
                    }
                case OptionKey.okOptionsText:
                    // The byte chooses the text that GetOptionListWorkMode later compares for
                    // olkDeviceMode, so these strings and that comparison must stay in step.
                    byte m = Convert.ToByte(arg);
                    switch (m)
                    {
                        case 1:
                            return Strings.OptionsTextStandart;
                        case 2:
                            return Strings.OptionsTextAdvanced;
                        default:
                            return Strings.OptionsTextBasic;
                    }
                case OptionKey.okAnalogChannelsMaxCount:
                    return AnalogChannelsMaxCount;
                case OptionKey.okDigitalChannelsMaxCount:
                    return DigitalChannelsMaxCount;
                case OptionKey.okMaxFftBufferSize:
                    return 32;
                case OptionKey.okFPGAPresent:
                    return FPGAPresentInHardware;
                case OptionKey.okHardwareType:
                    return HardwareType;
                case OptionKey.okTriggerOffset:
                    // Expects (device mode, sampling-rate index); any other argument or an unlisted
                    // mode gives 0. Rows of Trigger.Offset follow typeMode: Slow, Fast, Slow with
                    // PG, PG only. An index past the 27 columns throws IndexOutOfRangeException.
                    Tuple<DeviceModeType, int> tpl = arg as Tuple<DeviceModeType, int>;
                    if (tpl == null)
                        return 0;
                    int samplingRateIndex = tpl.Item2;
                    int typeMode;
                    switch (tpl.Item1)
                    {
                        case DeviceModeType.dmtBasicAx0Dx32Rx1:
                            typeMode = 0;
                            break;
                        case DeviceModeType.dmtStandardAx0Dx16Rx2:
                            typeMode = 1;
                            break;
                        case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                            typeMode = 2;
                            break;
                        case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                            typeMode = 3;
                            break;
                        default:
                            typeMode = -1;
                            break;
                    }
                    if (typeMode < 0)
                        return 0;
                    // Worked case: (dmtStandardAx0Dx16Rx2, 1) reads row 1, column 1 and gives −19,
                    // while (dmtBasicAx0Dx32Rx1, 0) gives 0.
                    return (int)Trigger.Offset[typeMode, samplingRateIndex];
                case OptionKey.okAUXDividerResolutionFactor:
                    return AUXDividerResolutionFactor;
                default:
                    return null;
            }
        }

        // public methods

        /// <summary>
        /// retrieve some option list
        /// </summary>
        public override OptionList GetOptionList(OptionListKey olk, object arg, bool forceclone)
        {
            // Each list is built once from its static array and cached in the matching m field.
            // Later calls without forceclone return that same instance. With forceclone, each call
            // builds a fresh OptionList with the extra true argument and leaves the cache
            // untouched. olkWindowTension and keys without a case give null.
            switch (olk)
            {
                case OptionListKey.olkSamplingRates:
                    if (mSamplingRates == null)
                        mSamplingRates = new OptionList(SamplingRates);
                    if (!forceclone)
                        return mSamplingRates;
                    return new OptionList(SamplingRates, true);
                case OptionListKey.olkCaptureMode:
                    if (mCaptureMode == null)
                        mCaptureMode = new OptionList(CaptureMode);
                    if (!forceclone)
                        return mCaptureMode;
                    return new OptionList(CaptureMode, true);
                case OptionListKey.olkWindowTension:
                    return null;
                case OptionListKey.olkChannelDisplaySet:
                    if (mChannelDisplaySets == null)
                        mChannelDisplaySets = new OptionList(ChannelDisplaySets);
                    if (!forceclone)
                        return mChannelDisplaySets;
                    return new OptionList(ChannelDisplaySets, true);
                case OptionListKey.olkFftChannelDisplaySet:
                    if (mFftChannelDisplaySets == null)
                        mFftChannelDisplaySets = new OptionList(FftChannelDisplaySets);
                    if (!forceclone)
                        return mFftChannelDisplaySets;
                    return new OptionList(FftChannelDisplaySets, true);
                case OptionListKey.olkInterLevelCondition:
                    if (mInterLevelCondition == null)
                        mInterLevelCondition = new OptionList(InterLevelCondition);
                    if (!forceclone)
                        return mInterLevelCondition;
                    return new OptionList(InterLevelCondition, true);
                case OptionListKey.olkNoiseRejection:
                    if (mNoiseRejection == null)
                        mNoiseRejection = new OptionList(NoiseRejection);
                    if (!forceclone)
                        return mNoiseRejection;
                    return new OptionList(NoiseRejection, true);
                case OptionListKey.olkPinAuxConnection:
                    if (mPinAux == null)
                        mPinAux = new OptionList(PinAux);
                    if (!forceclone)
                        return mPinAux;
                    return new OptionList(PinAux, true);
                case OptionListKey.olkDeviceMode:
                    if (mDeviceMode == null)
                        mDeviceMode = new OptionList(DeviceMode);
                    if (!forceclone)
                        return mDeviceMode;
                    return new OptionList(DeviceMode, true);
                case OptionListKey.olkDigitalInputTreshold:
                    if (mDigitalInputTreshold == null)
                        mDigitalInputTreshold = new OptionList(DigitalInputTreshold);
                    if (!forceclone)
                        return mDigitalInputTreshold;
                    return new OptionList(DigitalInputTreshold, true);
                case OptionListKey.olkDigitalOutputTreshold:
                    if (mDigitalOutputTreshold == null)
                        mDigitalOutputTreshold = new OptionList(DigitalOutputTreshold);
                    if (!forceclone)
                        return mDigitalOutputTreshold;
                    return new OptionList(DigitalOutputTreshold, true);
                case OptionListKey.olkLevelCondition:
                    if (mLevelCondition == null)
                        mLevelCondition = new OptionList(LevelCondition);
                    if (!forceclone)
                        return mLevelCondition;
                    return new OptionList(LevelCondition, true);
                case OptionListKey.olkPGResolution:
                    if (mPGResolution == null)
                        mPGResolution = new OptionList(PGResolution);
                    if (!forceclone)
                        return mPGResolution;
                    return new OptionList(PGResolution, true);
                case OptionListKey.olkChannelGain:
                    if (mChannelGain == null)
                        mChannelGain = new OptionList(ChannelGain);
                    if (!forceclone)
                        return mChannelGain;
                    return new OptionList(ChannelGain, true);
                case OptionListKey.olkChannelCoupling:
                    if (mChannelCoupling == null)
                        mChannelCoupling = new OptionList(ChannelCoupling);
                    if (!forceclone)
                        return mChannelCoupling;
                    return new OptionList(ChannelCoupling, true);
                case OptionListKey.olkChannelEdge:
                    if (mChannelEdge == null)
                        mChannelEdge = new OptionList(ChannelEdge);
                    if (!forceclone)
                        return mChannelEdge;
                    return new OptionList(ChannelEdge, true);
                case OptionListKey.olkChannelProbe:
                    if (mChannelProbe == null)
                        mChannelProbe = new OptionList(ChannelProbe);
                    if (!forceclone)
                        return mChannelProbe;
                    return new OptionList(ChannelProbe, true);
                case OptionListKey.olkFftBufLengths:
                    if (mFftBufLengths == null)
                        mFftBufLengths = new OptionList(FftBufLengths);
                    if (!forceclone)
                        return mFftBufLengths;
                    return new OptionList(FftBufLengths, true);
            }
            return null;
        }

        /// <summary>
        /// retrieve some default option values
        /// </summary>
        public override OptionBag GetDefaultOptions()
        {
            // Builds a new bag with a value for every key that DecodeOptions and the logger read,
            // so a bag from here decodes without missing keys. Index-style options start at 0, and
            // the bool options start false.
            OptionBag ret = new OptionBag();

            ret.SetOption("GeneralMode", GeneralModeType.GENERALMODE_AUTO);
            // BufferSize starts at the device maximum, which SetRamSize also uses as its upper
            // bound and as the fallback for values out of range.
            ret.SetOption("BufferSize", usedDeviceInfo.MaxBufferSize);
            ret.SetOption("FftBufferSize", 0);
            ret.SetOption("DeviceMode", 0);
            ret.SetOption("BeepOnTrigger", false);
            // 50 percent places the trigger mid-buffer: DecodeOptions turns it into Size × 0.5,
            // rounded down to an even count, e.g. 131072 for Size 262144.
            ret.SetOption("PostTriggerPercent", 50);
            ret.SetOption("SamplingClock", 1);
            ret.SetOption("GOFValue", 0);
            ret.SetOption("PinAux", 0);
            ret.SetOption("DigitalOutputTreshold", 0);
            ret.SetOption("DigitalInputTreshold", 2);
            ret.SetOption("InterlevelCondition", (int)InterLevelConditionType.Level1_TRIG);
            // Delays are stored as doubles because SetInterLevelCondition and SetTriggerDelay
            // unbox them with a (double) cast. An int stored here would throw InvalidCastException
            // there.
            ret.SetOption("InterlevelDelayValue", 0.0);
            ret.SetOption("TriggerDelayValue", 0.0);
            ret.SetOption("PGResolution", 0);
            ret.SetOption("PGSequenceLength", 64);
            ret.SetOption("PGAutoLength", false);
            // The pattern array holds FpgaConst.MaxIntRamSize zeros. WriteInternalRAM sends the
            // first PGSequenceLength words of it, 64 by default.
            int[] pgpat = new int[FpgaConst.MaxIntRamSize];
            ret.SetOption("PGPattern", pgpat);
            ret.SetOption("GeneratorEdge", 0);
            ret.SetOption("GIFValue", 0);
            // nhalf covers the 16-channel option names. For each of the two levels, the inner loop
            // fills all 32 channels of the wider set and, alongside, channels 0 to 15 of the
            // narrower set.
            int nhalf = 16;
            for (int tr = 0; tr < LevelsMaxCount; tr++)
            {
                ret.SetOption("LevelEdgesToSkip", tr, 0);
                ret.SetOption("LevelPatternWidth", tr, 0);
                ret.SetOption("LevelCondition", tr, 0);
                for (int ch = 0; ch < DigitalChannelsMaxCount; ch++)
                {
                    ret.SetOption(OptionBag.OptionNameNumbered("LevelChannelEdge", DigitalChannelsMaxCount), tr, ch, 0);
                    ret.SetOption(OptionBag.OptionNameNumbered("LevelChannelPattern", DigitalChannelsMaxCount), tr, ch, 0);
                    if (ch < nhalf)
                    {
                        ret.SetOption(OptionBag.OptionNameNumbered("LevelChannelEdge", nhalf), tr, ch, 0);
                        ret.SetOption(OptionBag.OptionNameNumbered("LevelChannelPattern", nhalf), tr, ch, 0);
                    }
                }
            }
            for (int an = 0; an < AnalogChannelsMaxCount; an++)
            {
                ret.SetOption("AnalogChannelGain", an, 0);
                ret.SetOption("AnalogChannelProbe", an, 0);
                ret.SetOption("AnalogChannelEdge", an, 0);
                ret.SetOption("AnalogChannelCoupling", an, 0);
                ret.SetOption("AnalogFftWindow", an, 0);
                ret.SetOption("NoiseRejection", an, 0);
                ret.SetOption("AnalogTriggerLevel", an, 0);
            }
            ret.SetOption("IsLogger", false);
            ret.SetOption("LogStopOnError", false);
            ret.SetOption("LogFFTDisable", false);
            ret.SetOption("LogMaxTime", 0);
            ret.SetOption("LogMaxFileLen", 0);
            ret.SetOption("LogRefreshGap", 0);
            ret.SetOption("LogFileName", "");
            ret.LatchHardwareKeys();
            return ret;
        }

        /// <summary>
        /// evaluate where is work method executed
        /// </summary>
        public override int GetOptionListWorkMode(OptionListKey olk, object arg)
        {
            // Returns a small code per list key that depends on arg; keys without a case,
            // olkWindowTension and olkCaptureMode all give 0.
            switch (olk)
            {
                case OptionListKey.olkSamplingRates:
                    // arg must be a Tuple<int>; with anything else the as-cast gives null and the
                    // next line throws NullReferenceException. dmtStandardAx0Dx16Rx2 gives 0 and
                    // every other mode gives 1.
                    Tuple<int> ctag = arg as Tuple<int>;
                    DeviceModeType mode = (DeviceModeType)ctag.Item1;
                    if (mode == DeviceModeType.dmtStandardAx0Dx16Rx2)
                        return 0;
                    return 1;
                case OptionListKey.olkDeviceMode:
                    // As in the sampling-rate case, an arg that is not a Tuple<string> gives null
                    // here and throws NullReferenceException on the next line.
                    Tuple<string> tpl = arg as Tuple<string>;
                    string opttext = tpl.Item1;
                    // Compared with the localized texts GetOption returns for okOptionsText:
                    // OptionsTextBasic gives 1, OptionsTextStandart gives 3, any other text 0.
                    if (opttext == Strings.OptionsTextBasic)
                        return 1;
                    if (opttext == Strings.OptionsTextStandart)
                        return 3;
                    return 0;
                case OptionListKey.olkWindowTension:
                    return 0;
                case OptionListKey.olkCaptureMode:
                    return 0;
                case OptionListKey.olkFftBufLengths:
                    // arg is the buffer size as a boxed int: 16384 or more gives 0, 8192 gives 1,
                    // 4096 gives 2, 2048 gives 4, 1024 gives 8, anything smaller 16.
                    int bsz = (int)arg;
                    if (bsz >= 16384)
                        return 0;
                    if (bsz >= 8192)
                        return 1;
                    if (bsz >= 4096)
                        return 2;
                    if (bsz >= 2048)
                        return 4;
                    if (bsz >= 1024)
                        return 8;
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// service test proc
        /// </summary>
        public override bool RunTest(Action<string> progress, ref string TestInfo, params object[] TestParameters)
        {
            // TestResults is cleared first so each run starts empty. The chosen test appends its
            // messages, and the whole text then replaces TestInfo, which goes in as the test name
            // and comes out as the report.
            TestResults = "";
            bool ok = false;
            switch (TestInfo)
            {
                case "InterfaceTest":
                    ok = InterfaceTest(progress, TestParameters);
                    break;
                case "ExternalRamTest":
                    ok = ExternalRamTest(progress, TestParameters);
                    break;
                default:
                    // An unknown name leaves ok false and reports only the wrong-procedure message
                    // with the given name.
                    TestResults = String.Format(Strings.ServiceTestWrongProcedure, TestInfo);
                    break;
            }
            TestInfo = TestResults;
            return ok;
        }

        // internal methods

        #region worker

        /// <summary>
        /// this is backgroung thread body  
        /// </summary>
        protected override void CaptureWorker_DoWork(object sender, DoWorkEventArgs dwea)
        {
            // worker is null if sender is not a BackgroundWorker. Only the demo path uses it; the
            // real capture methods poll captureWorker instead.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (usbFX2 != null)
            {
                // The usbFX2 object itself serves as the monitor and is held for the whole
                // capture, so any other code that locks it waits until the capture ends.
                // Monitor.Enter with the ref flag lets the finally release the lock only if it was
                // taken.
                object fx2lock = usbFX2;
                bool locked = false;
                try
                {
                    Monitor.Enter(fx2lock, ref locked);
                    // IsLogger is read from the live HardwareOptions, while both capture methods
                    // decode FrozenOptions. The cast needs a boxed bool.
                    bool ok = (bool)base.HardwareContextInUse.HardwareOptions.GetOption("IsLogger");
                    if (ok)
                    {
                        // use logger capture
                        if (MeasurementLoggedCaptureInternal(dwea))
                            dwea.Result = 0;
                        // LoggingActive is cleared under the logger state's own lock on every
                        // return of the logger method. The local copy makes Enter and Exit use the
                        // same object even if the field is later replaced.
                        LoggerState lstate = currentLoggerState;
                        bool dlocked = false;
                        try
                        {
                            Monitor.Enter(lstate, ref dlocked);
                            currentLoggerState.LoggingActive = false;
                        }
                        finally
                        {
                            if (dlocked)
                                Monitor.Exit(lstate);
                        }
                    }
                    else
                    {
                        // use standard capture
                        if (MeasurementCaptureInternal(dwea))
                            dwea.Result = 0;
                    }
                }
                finally
                {
                    if (locked)
                        Monitor.Exit(fx2lock);
                }
            }
            else
            {
                // use demo capture
                while (!dwea.Cancel)
                {
                    // Demo path, taken when usbFX2 is null. Each pass decodes a clone of the
                    // current options, walks through fake status texts, and publishes a measure
                    // whose buffers stay zero, because DecodeOptions sets IsDemo and ConvertBuffer
                    // then skips unpacking.
                    OptionBag HOpts = base.HardwareContextInUse.HardwareOptions.CloneMe();
                    DecodeOptions(HOpts);
                    SetStatusText(Strings.HardwareStatus_WaitingTriggerL1);
                    Thread.Sleep(60);
                    // In REPEAT mode each demo pass polls every 20 ms until cancellation or a
                    // force-trigger request, and the request is consumed. AUTO and SINGLE go
                    // straight on to the fake read.
                    if (DecodedHardwareOptions.Mode == (int)GeneralModeType.GENERALMODE_REPEAT)
                    {
                        for (; ; )
                        {
                            if (worker.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            if (base.IsForceTriggerRequested)
                            {
                                base.IsForceTriggerRequested = false;
                                break;
                            }
                            Thread.Sleep(20);
                        }
                    }
                    if (!dwea.Cancel)
                    {
                        SetStatusText(Strings.HardwareStatus_ReadingData);
                        Thread.Sleep(20);
                        // Five steps of DemoTime / DemoSteps = 100 ms, about 500 ms in all, report
                        // 16, 33, 50, 66 and 83 percent. The loop starts at 1, so 100 % is never
                        // reported.
                        for (int i = 1; i < DemoSteps; i++)
                        {
                            if (worker.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            Thread.Sleep(DemoTime / DemoSteps);
                            if (worker.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            worker.ReportProgress(100 * i / DemoSteps);
                            /// ignore FX2 requests in demo mode
                            if (base.IsForceTriggerRequested)
                            {
                                base.IsForceTriggerRequested = false;
                            }
                        }
                        if (!dwea.Cancel)
                        {
                            // MeasureInit uses the state just decoded from HOpts, so the published
                            // measure matches the options of this pass.
                            Measure measure = MeasureInit(HOpts);
                            base.HardwareContextInUse.Coordinator.NewMeasureReady(measure);
                        }
                    }
                    if (!dwea.Cancel)
                    {
                        // SINGLE ends the demo after one published measure with Result 0. Other
                        // modes decode the options again when HardwareOptions reports them dirty
                        // and start another pass.
                        if (DecodedHardwareOptions.Mode == (int)GeneralModeType.GENERALMODE_SINGLE)
                        {
                            dwea.Result = 0;
                            break;
                        }
                        if (base.HardwareContextInUse.HardwareOptions.IsDirty())
                        {
                            HOpts = base.HardwareContextInUse.HardwareOptions.CloneMe();
                            DecodeOptions(HOpts);
                        }
                    }
                }
                // Result 0 marks a demo run that was not cancelled; the stop status text and the
                // 40 ms pause follow in either case.
                if (!dwea.Cancel)
                    dwea.Result = 0;
                SetStatusText(Strings.HardwareStatus_StopMeasurements);
                Thread.Sleep(40);
            }
            // Reached on every return of the method without an exception, on the real and demo
            // paths alike, so the base class sees the capture thread as finished.
            base.IsCaptureRunningThread = false;
        }

        /// <summary>
        /// refresh measurement status
        /// </summary>
        /// <param name="txt">text</param>
        private void SetStatusText(String txt)
        {
            // Only the read of HardwareContextInUse happens under oplocker. Publish runs after the
            // lock is released, so event handlers do not run inside this method's lock.
            HardwareContext HContext = null;
            bool locked = false;
            try
            {
                Monitor.Enter(oplocker, ref locked);
                HContext = base.HardwareContextInUse;
            }
            finally
            {
                if (locked)
                    Monitor.Exit(oplocker);
            }
            HContext.LocalEventAggregator.GetEvent<DeviceStatusTextChangedEvent>().Publish(txt);
        }

        /// <summary>
        /// display error message
        /// </summary>
        /// <param name="txt">text</param>
        private Boolean SetErrorMessage(String txt)
        {
            // Always returns false, which lets callers write return SetErrorMessage(...) to end a
            // failed step. The asterisks set the text apart from normal status texts.
            SetStatusText(String.Format(" ***** {0} ", txt));
            return false;
        }

        #endregion

        #region options

        /// <summary>
        /// benefits: user options are available directly (not via Tuple) and check for changes is performed
        /// </summary>
        public override Boolean DecodeOptions(OptionBag bag)
        {
            // Each setter compares the bag with the decoded fields and returns true on a change.
            // The non-short-circuit |= on bool runs every setter even after an earlier one has
            // already reported a change.
            Boolean needrefresh = false;
            needrefresh |= SetGeneralMode(bag);
            needrefresh |= SetRamSize(bag);
            // ExtBuffer only grows. It is reallocated when missing or shorter than Size and is
            // kept otherwise, so a smaller Size reuses the larger array, old contents included.
            if (DecodedHardwareOptions.ram.ExtBuffer == null ||
                DecodedHardwareOptions.ram.ExtBuffer.Length < DecodedHardwareOptions.ram.Size)
                DecodedHardwareOptions.ram.ExtBuffer = new int[DecodedHardwareOptions.ram.Size];
            // Order matters. SetDeviceMode must run before SetModeForExtRam and
            // SetDigitalInOutTreshold, which read the decoded DeviceMode. SetTriggerLevelCondition
            // sets Source and SetAnalogChannel sets Range, and SetAnalogTrigerLevel reads both.
            // SetModeForExtRam must precede SetPGOptions, which overwrites pg.Mode.
            needrefresh |= SetDeviceMode(bag);
            DecodedHardwareOptions.IsBeeper = (bool)bag.GetOption("BeepOnTrigger");
            // & -2 clears bit 0, rounding down to an even count: Size 100 at 37 percent gives
            // 37.0, stored as 36, and Size 262144 at 50 percent gives 131072.
            int p = (int)(((bag.IntOption("PostTriggerPercent")) / 100.0) * DecodedHardwareOptions.ram.Size) & -2;
            needrefresh |= DecodedHardwareOptions.trigger.PostTriggerValue != p;
            DecodedHardwareOptions.trigger.PostTriggerValue = p;
            needrefresh |= SetModeForExtRam(bag);
            needrefresh |= SetDividerFrequency(bag);
            needrefresh |= SetDividerMode(bag);
            needrefresh |= SetDigitalInOutTreshold(bag);
            needrefresh |= SetTriggerLevelCondition(bag);
            needrefresh |= SetInterLevelCondition(bag);
            needrefresh |= SetTriggerDelay(bag);
            needrefresh |= SetAnalogChannel(bag);
            needrefresh |= SetAnalogTrigerLevel(bag);
            needrefresh |= SetAnalogHistereze(bag);
            needrefresh |= PrepareFftWindow(bag);
            // SetPGOptions always returns true, so DecodeOptions as a whole always returns true.
            needrefresh |= SetPGOptions(bag);
            needrefresh |= SetLoggerOptions(bag);
            // IsDemo follows usbFX2 at each decode, so ConvertBuffer skips unpacking whenever no
            // device is attached at that moment.
            DecodedHardwareOptions.IsDemo = usbFX2 == null;
            return needrefresh;
        }

        /// <summary>
        /// benefits: detect changes
        /// </summary>
        private Boolean SetGeneralMode(OptionBag bag)
        {
            // The stored value is compared before normalization. REPEAT and SINGLE are kept, and
            // every other value, including one outside the enum, is stored as AUTO.
            int val = bag.IntOption("GeneralMode");
            if (DecodedHardwareOptions.Mode == val)
                return false;
            if (val != (int)GeneralModeType.GENERALMODE_REPEAT && val != (int)GeneralModeType.GENERALMODE_SINGLE)
                val = (int)GeneralModeType.GENERALMODE_AUTO;
            DecodedHardwareOptions.Mode = val;
            return true;
        }

        /// <summary>
        /// benefits: detect changes and checks
        /// </summary>
        private Boolean SetRamSize(OptionBag bag)
        {
            // A value of 0 or less, or one above usedDeviceInfo.MaxBufferSize, falls back to the
            // maximum; BufferSize 0, for example, gives MaxBufferSize.
            int val = bag.IntOption("BufferSize");
            if (DecodedHardwareOptions.ram.Size == val)
                return false;
            int max = usedDeviceInfo.MaxBufferSize;
            if (val <= 0 || val > max)
                val = max;
            DecodedHardwareOptions.ram.Size = val;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters
        /// </summary>
        private Boolean SetDeviceMode(OptionBag bag)
        {
            // The value comes from the device-mode list. The base class channel counts are
            // recomputed only when it differs from the decoded mode, so an unchanged mode leaves
            // them as they are.
            int val = bag.IntItemOption("DeviceMode", this, OptionListKey.olkDeviceMode, null);
            if (DecodedHardwareOptions.DeviceMode == val)
                return false;
            DecodedHardwareOptions.DeviceMode = val;
            /// values depend on DeviceMode, and should be acessed via updated HardwareOptions, not once
            base.DigitalChannelCount = 0;
            base.PGchannelCount = 0;
            base.AnalogChannelCount = 0;
            // All counts are reset first, so a mode not listed leaves all three at zero. The
            // analog modes take their counts from their names (A, PG and D counts).
            switch ((DeviceModeType)DecodedHardwareOptions.DeviceMode)
            {
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                    base.AnalogChannelCount = 2;
                    base.DigitalChannelCount = 16;
                    break;
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    base.AnalogChannelCount = 2;
                    break;
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    base.AnalogChannelCount = 2;
                    base.PGchannelCount = 16;
                    break;
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    base.AnalogChannelCount = 2;
                    base.PGchannelCount = 8;
                    base.DigitalChannelCount = 8;
                    break;
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    base.DigitalChannelCount = 16;
                    break;
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    base.DigitalChannelCount = 32;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    base.PGchannelCount = 16;
                    base.DigitalChannelCount = 16;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    base.PGchannelCount = 32;
                    break;
            }
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters (and more encapsultation)
        /// </summary>
        private Boolean SetModeForExtRam(OptionBag bag)
        {
            int sampling;
            int mode = -1;
            int subm = -1;
            int pgm = -1, pgsm = -1;
            bool pg;
            // RAM mode 4 goes with SamplingClock 1 and mode 3 with other values, except
            // dmtStandardAx0Dx16Rx2 at 0, which uses mode 5. That mode uses sub mode 1 except in
            // mode 5.
            // Non-PG modes set pg.Mode and pg.SubMode to −1, and SetPGOptions, which runs later,
            // sets pg.Mode to 2. No values are known for the analog modes: the 2xRam
            // one packs two samples a word as the 2xRAM digital mode does and takes its values,
            // the PG ones take those of the PG mode of the same width (PG sub mode 2 for 8
            // channels is inferred), and the 1xRam one takes the default branch.
            switch ((DeviceModeType)DecodedHardwareOptions.DeviceMode)
            {
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 1)
                        mode = 4;
                    else
                        mode = 3;
                    subm = 0;
                    pg = false;
                    break;
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 0)
                    {
                        mode = 5;
                        subm = 0;
                    }
                    else if (sampling == 1)
                    {
                        mode = 4;
                        subm = 1;
                    }
                    else
                    {
                        mode = 3;
                        subm = 1;
                    }
                    pg = false;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 1)
                        mode = 4;
                    else
                        mode = 3;
                    subm = 0;
                    pg = true;
                    pgm = 2;
                    pgsm = 1;
                    break;
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 1)
                        mode = 4;
                    else
                        mode = 3;
                    subm = 0;
                    pg = true;
                    pgm = 2;
                    pgsm = 2;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 1)
                    {
                        mode = 4;
                        subm = 0;
                    }
                    else
                    {
                        mode = 3;
                        subm = 0;
                    }
                    pg = true;
                    pgm = 2;
                    pgsm = 0;
                    break;
                default:
                    sampling = bag.IntOption("SamplingClock");
                    if (sampling == 1)
                    {
                        mode = 4;
                        subm = 0;
                        pg = false;
                    }
                    else
                    {
                        mode = 3;
                        subm = 0;
                        pg = false;
                    }
                    break;
            }
            // All five decoded values are compared and written together, so a change in any one of
            // them updates all five and reports a single change.
            if (DecodedHardwareOptions.ram.Mode == mode &&
                DecodedHardwareOptions.ram.SubMode == subm &&
                DecodedHardwareOptions.IsPG == pg &&
                DecodedHardwareOptions.pg.Mode == pgm &&
                DecodedHardwareOptions.pg.SubMode == pgsm)
                return false;
            DecodedHardwareOptions.ram.Mode = mode;
            DecodedHardwareOptions.ram.SubMode = subm;
            DecodedHardwareOptions.pg.Mode = pgm;
            DecodedHardwareOptions.pg.SubMode = pgsm;
            DecodedHardwareOptions.IsPG = pg;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetDividerFrequency(OptionBag bag)
        {
            // The cast needs GetItemOption to return the Tuple<int,int> of a SamplingRates entry.
            // Its Item2 becomes InternalReload, so the 10 MHz entry gives 9.
            Tuple<int, int> ctag = (Tuple<int, int>)bag.GetItemOption("SamplingClock", this, OptionListKey.olkSamplingRates, null);
            int p = ctag.Item2;
            int f = bag.IntOption("GOFValue");
            double dco = (double)f;
            // 1.0 / 0.0 is positive infinity in double arithmetic and raises no exception. The f
            // == 0 test below keeps that value out of the int cast, whose result for infinity is
            // unspecified in unchecked C#.
            double per = 1.0 / dco;
            // The external reload is half the AUX period in 5 ns steps. GOFValue 1000 gives 1 ms /
            // 5 ns = 200000, halved to 100000. GOFValue 0 (the default) has no period and gives 0.
            int t = f == 0 ? 0 : (int)(per / AUXDividerResolutionFactor) / 2;
            if (DecodedHardwareOptions.divider.InternalReload == p && DecodedHardwareOptions.divider.ExternalReload == t)
                return false;
            DecodedHardwareOptions.divider.InternalReload = p;
            DecodedHardwareOptions.divider.ExternalReload = t;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetDividerMode(OptionBag bag)
        {
            int val = bag.IntItemOption("PinAux", this, OptionListKey.olkPinAuxConnection, null);
            if (DecodedHardwareOptions.divider.Mode == val)
                return false;
            DecodedHardwareOptions.divider.Mode = val;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetDigitalInOutTreshold(OptionBag bag)
        {
            // The packing depends on DeviceMode compared as a plain int. Modes 1, 2, 5 and 6 put
            // the sense value at bit 16 and again in bits 0 to 7, with the drive value in bits 8
            // to 15. Modes 7 and 10 send only the drive value, modes 8 and 9 send drive and low
            // sense, and any other mode gives 0.
            int todrive = bag.IntItemOption("DigitalOutputTreshold", this, OptionListKey.olkDigitalOutputTreshold, null);
            int tosense = bag.IntItemOption("DigitalInputTreshold", this, OptionListKey.olkDigitalInputTreshold, null);
            int p = 0;
            switch (DecodedHardwareOptions.DeviceMode)
            {
                case 1:
                case 2:
                case 5:
                    // Worked case: sense 2 and drive 1 give (2 << 16) | (1 << 8) | 2 = 131072 +
                    // 256 + 2 = 131330.
                    p = tosense << 16;
                    p |= todrive << 8;
                    p |= tosense;
                    break;
                case 7:
                case 10:
                    p = 0;
                    p |= todrive << 8;
                    break;
                case 8:
                case 9:
                    p = 0;
                    p |= todrive << 8;
                    p |= tosense;
                    break;
                case 6:
                    p = tosense << 16;
                    p |= todrive << 8;
                    p |= tosense;
                    break;
            }
            if (DecodedHardwareOptions.trigger.digital.Tresholds == p)
                return false;
            DecodedHardwareOptions.trigger.digital.Tresholds = p;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetTriggerLevelCondition(OptionBag bag)
        {
            // Builds, for both levels, the edge channel, edge type, pattern value and mask, and
            // FpgaConst trigger code in local arrays. A level is copied into the decoded state
            // only when one of its fields differs.
            Boolean needrefresh = false;
            int[] edge = new int[LevelsMaxCount];
            int[] chnn = new int[LevelsMaxCount];
            int[] ptrn = new int[LevelsMaxCount];
            int[] ptrm = new int[LevelsMaxCount];
            int[] mode = new int[LevelsMaxCount];
            // AnalogSource starts from the decoded source, so it keeps its old value when neither
            // level uses an analog condition. When both levels do, level 2's choice wins because
            // it is decoded last.
            int AnalogSource = DecodedHardwareOptions.trigger.analog.Source;
            DeviceModeType wm = (DeviceModeType)bag.IntItemOption("DeviceMode", this, OptionListKey.olkDeviceMode, null);
            // The channel count comes from the device mode in the bag, not the decoded one. Option
            // names are numbered by that count, which is why GetDefaultOptions creates both the
            // 32- and the 16-channel sets. The counts are those the coordinator gives the channel
            // list (SetupAnalogDigital): 16 in the 2xRAM digital mode and the analog modes.
            int ndigchs = wm == DeviceModeType.dmtBasicAx0Dx32Rx1 || wm == DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1 ||
                          wm == DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1 ? 32 : 16;
            for (int lvl = 0; lvl < LevelsMaxCount; lvl++)
            {
                int skips = bag.IntOption("LevelEdgesToSkip", lvl);
                int width = bag.IntOption("LevelPatternWidth", lvl);
                int condition = bag.IntItemOption("LevelCondition", lvl, this, OptionListKey.olkLevelCondition, null);
                { // digital section
                    // mdch is the one-bit mask for channel dch: 1, 2, 4 and so on up to 1 << 31,
                    // which is int.MinValue, for channel 31.
                    for (int dch = 0, mdch = 1; dch < ndigchs; dch++, mdch <<= 1)
                    {
                        int edgech = bag.IntOption(OptionBag.OptionNameNumbered("LevelChannelEdge", ndigchs), lvl, dch);
                        int patch = bag.IntOption(OptionBag.OptionNameNumbered("LevelChannelPattern", ndigchs), lvl, dch);
                        // When several channels have an edge set, the highest index wins because
                        // the loop overwrites. With none set, edge and channel keep their initial
                        // 0.
                        if (edgech != (int)DigitalChannelEdgeType.NONE)
                        {
                            edge[lvl] = edgech;
                            chnn[lvl] = dch;
                        }
                        // Worked case: channel 0 ALWAYS_1, channel 1 ALWAYS_0 and all others
                        // IGNORE give Value 2 and Mask 1. A pattern value not listed is treated
                        // like ALWAYS_1.
                        switch ((DigitalChannelPatternType)patch)
                        {
                            case DigitalChannelPatternType.ALWAYS_1:
                                ptrn[lvl] &= ~mdch;
                                ptrm[lvl] |= mdch;
                                break;
                            case DigitalChannelPatternType.ALWAYS_0:
                                ptrn[lvl] |= mdch;
                                ptrm[lvl] &= ~mdch;
                                break;
                            case DigitalChannelPatternType.IGNORE:
                                ptrn[lvl] &= ~mdch;
                                ptrm[lvl] &= ~mdch;
                                break;
                            default:
                                ptrn[lvl] &= ~mdch;
                                ptrm[lvl] |= mdch;
                                break;
                        }
                    }
                    // A condition not listed leaves mode[lvl] at 0. In the three edge conditions,
                    // NONE, BOTH and unknown edge types all use the any-edge code.
                    switch ((LevelConditionType)condition)
                    {
                        case LevelConditionType.Edge:
                            {
                                DigitalChannelEdgeType edg = (DigitalChannelEdgeType)edge[lvl];
                                switch (edg)
                                {
                                    case DigitalChannelEdgeType.NONE:
                                        mode[lvl] = FpgaConst.Trigger.AnyEdge;
                                        break;
                                    case DigitalChannelEdgeType.RISING:
                                        mode[lvl] = FpgaConst.Trigger.RisingEdge;
                                        break;
                                    case DigitalChannelEdgeType.FALLING:
                                        mode[lvl] = FpgaConst.Trigger.FallingEdge;
                                        break;
                                    case DigitalChannelEdgeType.BOTH:
                                        mode[lvl] = FpgaConst.Trigger.AnyEdge;
                                        break;
                                    default:
                                        mode[lvl] = FpgaConst.Trigger.AnyEdge;
                                        break;
                                }
                            }
                            break;
                        case LevelConditionType.Pattern:
                            mode[lvl] = FpgaConst.Trigger.Pattern;
                            break;
                        case LevelConditionType.EdgeAndPattern:
                            {
                                DigitalChannelEdgeType edg = (DigitalChannelEdgeType)edge[lvl];
                                switch (edg)
                                {
                                    case DigitalChannelEdgeType.NONE:
                                        mode[lvl] = FpgaConst.Trigger.PatternAndAnyEdge;
                                        break;
                                    case DigitalChannelEdgeType.RISING:
                                        mode[lvl] = FpgaConst.Trigger.PatternAndRisingEdge;
                                        break;
                                    case DigitalChannelEdgeType.FALLING:
                                        mode[lvl] = FpgaConst.Trigger.PatternAndFallingEdge;
                                        break;
                                    case DigitalChannelEdgeType.BOTH:
                                        mode[lvl] = FpgaConst.Trigger.PatternAndAnyEdge;
                                        break;
                                    default:
                                        mode[lvl] = FpgaConst.Trigger.PatternAndAnyEdge;
                                        break;
                                }
                            }
                            break;
                        case LevelConditionType.EdgeOrPattern:
                            {
                                DigitalChannelEdgeType edg = (DigitalChannelEdgeType)edge[lvl];
                                switch (edg)
                                {
                                    case DigitalChannelEdgeType.NONE:
                                        mode[lvl] = FpgaConst.Trigger.PatternOrAnyEdge;
                                        break;
                                    case DigitalChannelEdgeType.RISING:
                                        mode[lvl] = FpgaConst.Trigger.PatternOrRisingEdge;
                                        break;
                                    case DigitalChannelEdgeType.FALLING:
                                        mode[lvl] = FpgaConst.Trigger.PatternOrFallingEdge;
                                        break;
                                    case DigitalChannelEdgeType.BOTH:
                                        mode[lvl] = FpgaConst.Trigger.PatternOrAnyEdge;
                                        break;
                                    default:
                                        mode[lvl] = FpgaConst.Trigger.PatternOrAnyEdge;
                                        break;
                                }
                            }
                            break;
                        case LevelConditionType.AnalogA_TRIG:
                            {
                                // The edge of analog channel A is always read from option index 0,
                                // whichever level is being decoded. Only EdgeFalling gives a
                                // falling trigger; every other value gives a rising one.
                                byte ch = (byte)bag.GetItemOption("AnalogChannelEdge", 0, this, OptionListKey.olkChannelEdge, null);
                                AnalogSource = 0;
                                if (ch == FpgaConst.EdgeFalling)
                                    mode[lvl] = FpgaConst.Trigger.AnalogAFalling;
                                else
                                    mode[lvl] = FpgaConst.Trigger.AnalogARising;
                            }
                            break;
                        case LevelConditionType.AnalogB_TRIG:
                            {
                                byte ch = (byte)bag.GetItemOption("AnalogChannelEdge", 1, this, OptionListKey.olkChannelEdge, null);
                                AnalogSource = 1;
                                if (ch == FpgaConst.EdgeFalling)
                                    mode[lvl] = FpgaConst.Trigger.AnalogBFalling;
                                else
                                    mode[lvl] = FpgaConst.Trigger.AnalogBRising;
                            }
                            break;
                    }
                    // The seven fields of a level are compared and copied together, so needrefresh
                    // reflects a change in any of them.
                    if (DecodedHardwareOptions.trigger.digital.edge[lvl].Channel != chnn[lvl] ||
                        DecodedHardwareOptions.trigger.digital.edge[lvl].Type != edge[lvl] ||
                        DecodedHardwareOptions.trigger.digital.edge[lvl].SkipValue != skips ||
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Value != ptrn[lvl] ||
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Mask != ptrm[lvl] ||
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Width != width ||
                        DecodedHardwareOptions.trigger.mode[lvl].Value != mode[lvl])
                    {
                        needrefresh = true;
                        DecodedHardwareOptions.trigger.digital.edge[lvl].Channel = chnn[lvl];
                        DecodedHardwareOptions.trigger.digital.edge[lvl].Type = edge[lvl];
                        DecodedHardwareOptions.trigger.digital.edge[lvl].SkipValue = skips;
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Value = ptrn[lvl];
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Mask = ptrm[lvl];
                        DecodedHardwareOptions.trigger.digital.pattern[lvl].Width = width;
                        DecodedHardwareOptions.trigger.mode[lvl].Value = mode[lvl];
                    }
                }
            }
            if (DecodedHardwareOptions.trigger.analog.Source != AnalogSource)
            {
                needrefresh = true;
                DecodedHardwareOptions.trigger.analog.Source = AnalogSource;
            }
            return needrefresh;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetInterLevelCondition(OptionBag bag)
        {
            int val = bag.IntItemOption("InterlevelCondition", this, OptionListKey.olkInterLevelCondition, null);
            // InterlevelDelayValue must be a boxed double. It is divided by 5 and clamped to the
            // uint range, and Convert.ToUInt32 then rounds to the nearest integer with ties to
            // even: 12.0 gives 2, 12.5 gives 2 and 17.5 gives 4.
            double tim = (double)bag.GetOption("InterlevelDelayValue") / 5.0;
            if (tim > uint.MaxValue)
                tim = uint.MaxValue;
            if (tim < 0.0)
                tim = 0.0;
            uint offs = Convert.ToUInt32(tim);
            if (DecodedHardwareOptions.trigger.digital.InterLevelMode == val && DecodedHardwareOptions.trigger.Space == offs)
                return false;
            DecodedHardwareOptions.trigger.digital.InterLevelMode = val;
            DecodedHardwareOptions.trigger.Space = offs;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetTriggerDelay(OptionBag bag)
        {
            // Same scheme as the inter-level delay, divided by 10 instead: 1234.0 gives 123.4,
            // stored as 123, and negative values become 0.
            double tim = (double)bag.GetOption("TriggerDelayValue") / 10.0;
            if (tim > uint.MaxValue)
                tim = uint.MaxValue;
            if (tim < 0.0)
                tim = 0.0;
            uint offs = Convert.ToUInt32(tim);
            if (DecodedHardwareOptions.trigger.Delay == offs)
                return false;
            DecodedHardwareOptions.trigger.Delay = offs;
            return true;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetAnalogChannel(OptionBag bag)
        {
            Boolean needrefresh = false;
            for (int ch = 0; ch < AnalogChannelsMaxCount; ch++)
            {
                // Only AC sets ACDC; DC, GND and unknown couplings all leave it false.
                int cpl = bag.IntItemOption("AnalogChannelCoupling", ch, this, OptionListKey.olkChannelCoupling, null);
                Boolean cacdc = (cpl == (int)ChannelCouplingType.AC);
                Boolean cdiv = DecodedHardwareOptions.trigger.analog.channel[ch].DIV;
                int pwm = DecodedHardwareOptions.trigger.analog.channel[ch].PwmGain;
                int rng = DecodedHardwareOptions.trigger.analog.channel[ch].Range;
                int gn = bag.IntItemOption("AnalogChannelGain", ch, this, OptionListKey.olkChannelGain, null);
                int pb = bag.IntItemOption("AnalogChannelProbe", ch, this, OptionListKey.olkChannelProbe, null);
                ChannelGainType cs = (ChannelGainType)gn;
                // Every branch sets all three values, so the values read beforehand never survive.
                // Worked case: 1 V gives DIV true, PwmGain 102 and Range 10000, and a value not in
                // the list gets the 2 V settings.
                switch (cs)
                {
                    case ChannelGainType.CH_GAIN_50mV:
                        cdiv = false;
                        pwm = 51;
                        rng = 500;
                        break;
                    case ChannelGainType.CH_GAIN_100mV:
                        cdiv = false;
                        pwm = 102;
                        rng = 1000;
                        break;
                    case ChannelGainType.CH_GAIN_200mV:
                        cdiv = false;
                        pwm = 204;
                        rng = 2000;
                        break;
                    case ChannelGainType.CH_GAIN_500mV:
                        cdiv = true;
                        pwm = 51;
                        rng = 5000;
                        break;
                    case ChannelGainType.CH_GAIN_1V:
                        cdiv = true;
                        pwm = 102;
                        rng = 10000;
                        break;
                    case ChannelGainType.CH_GAIN_2V:
                        cdiv = true;
                        pwm = 204;
                        rng = 20000;
                        break;
                    default:
                        cdiv = true;
                        pwm = 204;
                        rng = 20000;
                        break;
                }
                // The five fields of a channel are compared and written together, and the probe
                // value is stored as read from the list.
                if (DecodedHardwareOptions.trigger.analog.channel[ch].ACDC != cacdc ||
                 DecodedHardwareOptions.trigger.analog.channel[ch].DIV != cdiv ||
                 DecodedHardwareOptions.trigger.analog.channel[ch].PwmGain != pwm ||
                 DecodedHardwareOptions.trigger.analog.channel[ch].Range != rng ||
                 DecodedHardwareOptions.trigger.analog.channel[ch].Probe != pb)
                {
                    needrefresh = true;
                    DecodedHardwareOptions.trigger.analog.channel[ch].ACDC = cacdc;
                    DecodedHardwareOptions.trigger.analog.channel[ch].DIV = cdiv;
                    DecodedHardwareOptions.trigger.analog.channel[ch].PwmGain = pwm;
                    DecodedHardwareOptions.trigger.analog.channel[ch].Range = rng;
                    DecodedHardwareOptions.trigger.analog.channel[ch].Probe = pb;
                }
            }
            return needrefresh;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetAnalogTrigerLevel(OptionBag bag)
        {
            Boolean needrefresh = false;
            int ch = 0;
            int val = bag.IntOption("AnalogTriggerLevel", ch);
            double conv = 0;
            // The level maps linearly around 127, scaled by the Range of the current trigger
            // source channel. Range 20000 and level 5000 give 127 × (15000 / 20000 + 1) = 222.25,
            // stored as 222. Level 0 gives 127, and results above 255 or below 0 are clamped.
            conv = 127 * (((2 * val) * 1.5) / DecodedHardwareOptions.trigger.analog.channel[DecodedHardwareOptions.trigger.analog.Source].Range + 1);
            if (conv > 255)
                val = 255;
            else if (conv < 0)
                val = 0;
            else
                val = (int)conv;
            if (DecodedHardwareOptions.trigger.analog.channel[ch].Level != val)
            {
                DecodedHardwareOptions.trigger.analog.channel[ch].Level = val;
                needrefresh = true;
            }
            // Channel 1 is converted the same way with its own level but the source channel's
            // Range: a level of −20000 with Range 20000 gives 127 × (−1.5 + 1) = −63.5, clamped to
            // 0.
            ch = 1;
            val = bag.IntOption("AnalogTriggerLevel", ch);
            conv = 0;
            conv = 127 * (((2 * val) * 1.5) / DecodedHardwareOptions.trigger.analog.channel[DecodedHardwareOptions.trigger.analog.Source].Range + 1);
            if (conv > 255)
                val = 255;
            else if (conv < 0)
                val = 0;
            else
                val = (int)conv;
            if (DecodedHardwareOptions.trigger.analog.channel[ch].Level != val)
            {
                DecodedHardwareOptions.trigger.analog.channel[ch].Level = val;
                needrefresh = true;
            }
            return needrefresh;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean SetAnalogHistereze(OptionBag bag)
        {
            Boolean needrefresh = false;
            int ch = 0;
            // Each channel's noise-rejection choice is stored unchanged. The two channels are
            // checked separately, and a change in either reports a refresh.
            int hist = bag.IntItemOption("NoiseRejection", ch, this, OptionListKey.olkNoiseRejection, null);
            if (DecodedHardwareOptions.trigger.analog.channel[ch].Histereze != hist)
            {
                DecodedHardwareOptions.trigger.analog.channel[ch].Histereze = hist;
                needrefresh = true;
            }
            ch = 1;
            hist = bag.IntItemOption("NoiseRejection", ch, this, OptionListKey.olkNoiseRejection, null);
            if (DecodedHardwareOptions.trigger.analog.channel[ch].Histereze != hist)
            {
                DecodedHardwareOptions.trigger.analog.channel[ch].Histereze = hist;
                needrefresh = true;
            }
            return needrefresh;
        }

        /// <summary>
        /// benefits: easy access to additional parameters and detect changes
        /// </summary>
        private Boolean PrepareFftWindow(OptionBag bag)
        {
            Boolean needrefresh = false;
            for (int ch = 0; ch < AnalogChannelsMaxCount; ch++)
            {
                // Reads the window choice for each analog channel through olkChannelWindow and
                // stores it in FftWindow, reporting a change if any channel differs.
                int wnd = bag.IntItemOption("AnalogFftWindow", ch, this, OptionListKey.olkChannelWindow, null);
                if (DecodedHardwareOptions.FftWindow[ch] != wnd)
                {
                    needrefresh = true;
                    DecodedHardwareOptions.FftWindow[ch] = wnd;
                }
            }
            return needrefresh;
        }

        /// <summary>
        /// gather together all information about PG
        /// </summary>
        private Boolean SetPGOptions(OptionBag bag)
        {
            Boolean needrefresh = false;
            // Worked case: a value of 100 from the resolution list gives divider 100 / 5 − 1 = 19,
            // which SetCaptureParameters writes to address 10 when IsPG is set.
            int val = bag.IntItemOption("PGResolution", this, OptionListKey.olkPGResolution, null);
            val = (val / 5) - 1;
            int len = bag.IntOption("PGSequenceLength");
            Boolean aut = (bool)bag.GetOption("PGAutoLength");
            // The cast needs a boxed int array. GetDefaultOptions stores one of
            // FpgaConst.MaxIntRamSize words, and WriteInternalRAM sends SequenceLenght of them.
            int[] buf = (int[])bag.GetOption("PGPattern");
            needrefresh = true;
            DecodedHardwareOptions.pg.Mode = 2;
            DecodedHardwareOptions.pg.divider = val;
            DecodedHardwareOptions.pg.SequenceLenght = len;
            DecodedHardwareOptions.pg.AutoLenght = aut;
            DecodedHardwareOptions.pg.IntBuffer = buf;
            return needrefresh;
        }

        private Boolean SetLoggerOptions(OptionBag bag)
        {
            // All seven logger values are compared and copied together. The three flag casts need
            // boxed bools, and LogFileName is compared by string value.
            bool updated = false;
            bool isl = (bool)bag.GetOption("IsLogger");
            bool stp = (bool)bag.GetOption("LogStopOnError");
            bool fft = (bool)bag.GetOption("LogFFTDisable");
            int tim = bag.IntOption("LogMaxTime");
            int len = bag.IntOption("LogMaxFileLen");
            int gap = bag.IntOption("LogRefreshGap");
            String nam = bag.StringOption("LogFileName");
            if (DecodedHardwareOptions.IsLogger != isl ||
                DecodedHardwareOptions.lg.LogStopOnError != stp ||
                DecodedHardwareOptions.lg.LogFFTDisable != fft ||
                DecodedHardwareOptions.lg.LogMaxTime != tim ||
                DecodedHardwareOptions.lg.LogMaxFileLen != len ||
                DecodedHardwareOptions.lg.LogRefreshGap != gap ||
                DecodedHardwareOptions.lg.LogFileName != nam)
            {
                updated = true;
                DecodedHardwareOptions.IsLogger = isl;
                DecodedHardwareOptions.lg.LogStopOnError = stp;
                DecodedHardwareOptions.lg.LogFFTDisable = fft;
                DecodedHardwareOptions.lg.LogMaxTime = tim;
                DecodedHardwareOptions.lg.LogMaxFileLen = len;
                DecodedHardwareOptions.lg.LogRefreshGap = gap;
                DecodedHardwareOptions.lg.LogFileName = nam;
            }
            return updated;
        }
        #endregion

        #region mblocks

        #region fpgaInterface

        private Boolean SetCaptureParameters()
        {
            Console.WriteLine("SetCaptureParameters:  Kanał 0: {0}, kanał 1: {1}", DecodedHardwareOptions.trigger.digital.edge[0].Channel, DecodedHardwareOptions.trigger.digital.edge[1].Channel);

            // Writes every decoded setting to its register in a fixed order and stops at the first
            // failed write, returning false through SetErrorMessage. The threshold word goes
            // first, then gain, dividers, control word and trigger registers.
            if (!usbFX2.Write(FpgaConst.Address.CS_THRESHOLD, DecodedHardwareOptions.trigger.digital.Tresholds))
                return SetErrorMessage(Message_CyUSBError);

            int val = 0;
            int val2 = 0;
            int val3 = 0;
            // Channel 0 fills bits 0 to 9 and channel 1 bits 16 to 25, so the sum below equals a
            // bitwise OR while PwmGain stays under 256, and it is at most 204. Worked case:
            // channel 0 at 1 V DC gives 102, and channel 1 at 50 mV AC gives 51 << 16 | 1 << 24 |
            // 1 << 25 = 53673984, so 53674086 is sent.
            val |= DecodedHardwareOptions.trigger.analog.channel[0].PwmGain;
            val |= (DecodedHardwareOptions.trigger.analog.channel[0].DIV ? 0 : 1) << 8;
            val |= (DecodedHardwareOptions.trigger.analog.channel[0].ACDC ? 1 : 0) << 9;
            val2 |= DecodedHardwareOptions.trigger.analog.channel[1].PwmGain << 16;
            val2 |= (DecodedHardwareOptions.trigger.analog.channel[1].DIV ? 0 : 1) << 24;
            val2 |= (DecodedHardwareOptions.trigger.analog.channel[1].ACDC ? 1 : 0) << 25;
            val3 = val2 + val;
            if (!usbFX2.Write(FpgaConst.Address.CS_GAIN, val3))
                return SetErrorMessage(Message_CyUSBError);
            // The 150 ms pause comes between the gain word and the divider writes on every call,
            // so each SetCaptureParameters call takes at least that long.
            Thread.Sleep(150);

            if (!usbFX2.Write(FpgaConst.Address.CS_DIV0, DecodedHardwareOptions.divider.InternalReload))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_DIV1, DecodedHardwareOptions.divider.ExternalReload))
                return SetErrorMessage(Message_CyUSBError);
            // Control word at address 0: pg.SubMode at bit 9, pg.Mode at bit 6, ram.SubMode at bit
            // 4 and ram.Mode in the low bits. Worked case: the 16-channel PG mode at SamplingClock
            // 1 has 1, 2, 0 and 4, giving 512 + 128 + 4 = 644.
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.pg.Mode << 6) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_DSETUP, DecodedHardwareOptions.divider.Mode))
                return SetErrorMessage(Message_CyUSBError);
            // RamSize from the device info goes at bit 22 and Size − 1 below it, so Size may be at
            // most 4194304; the largest okMaxBufferSize value is 2097152. Size 262144 sends 262143
            // in the low bits.
            if (!usbFX2.Write(FpgaConst.Address.CS_SIZE, (usedDeviceInfo.RamSize << 22) |
                                                         (DecodedHardwareOptions.ram.Size - 1)))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_EDGE0, DecodedHardwareOptions.trigger.digital.edge[0].Channel))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_ESKIP0, DecodedHardwareOptions.trigger.digital.edge[0].SkipValue))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_PATTERN0, DecodedHardwareOptions.trigger.digital.pattern[0].Value))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_MASK0, DecodedHardwareOptions.trigger.digital.pattern[0].Mask))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_WIDTH0, DecodedHardwareOptions.trigger.digital.pattern[0].Width))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION0, DecodedHardwareOptions.trigger.mode[0].Value))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_EDGE1, DecodedHardwareOptions.trigger.digital.edge[1].Channel))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_ESKIP1, DecodedHardwareOptions.trigger.digital.edge[1].SkipValue))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_PATTERN1, DecodedHardwareOptions.trigger.digital.pattern[1].Value))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_MASK1, DecodedHardwareOptions.trigger.digital.pattern[1].Mask))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_WIDTH1, DecodedHardwareOptions.trigger.digital.pattern[1].Width))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION1, DecodedHardwareOptions.trigger.mode[1].Value))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_SELECTOR, DecodedHardwareOptions.trigger.digital.InterLevelMode))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_DELAY, DecodedHardwareOptions.trigger.Delay))
                return SetErrorMessage(Message_CyUSBError);
            // The post-trigger count minus one is shifted by an amount set by ram.SubMode: no
            // shift for 0, one bit for 1 and 3, two bits for 2. Worked case: PostTriggerValue
            // 131072 at sub mode 1 sends 131071 << 1 = 262142.
            switch (DecodedHardwareOptions.ram.SubMode)
            {
                case 0:
                    if (!usbFX2.Write(FpgaConst.Address.CS_POST_TRIG, DecodedHardwareOptions.trigger.PostTriggerValue - 1))
                        return SetErrorMessage(Message_CyUSBError);
                    break;
                case 1:
                    if (!usbFX2.Write(FpgaConst.Address.CS_POST_TRIG, (DecodedHardwareOptions.trigger.PostTriggerValue - 1) << 1))
                        return SetErrorMessage(Message_CyUSBError);
                    break;
                case 2:
                    if (!usbFX2.Write(FpgaConst.Address.CS_POST_TRIG, (DecodedHardwareOptions.trigger.PostTriggerValue - 1) << 2))
                        return SetErrorMessage(Message_CyUSBError);
                    break;
                case 3:
                    if (!usbFX2.Write(FpgaConst.Address.CS_POST_TRIG, (DecodedHardwareOptions.trigger.PostTriggerValue - 1) << 1))
                        return SetErrorMessage(Message_CyUSBError);
                    break;
                default:
                    if (!usbFX2.Write(FpgaConst.Address.CS_POST_TRIG, (DecodedHardwareOptions.trigger.PostTriggerValue - 1)))
                        return SetErrorMessage(Message_CyUSBError);
                    break;
            }
            if (!usbFX2.Write(FpgaConst.Address.CS_SPACE, DecodedHardwareOptions.trigger.Space))
                return SetErrorMessage(Message_CyUSBError);
            val = 0;
            // Both analog words carry the same source at bit 12, then that channel's Histereze at
            // bit 8 and its 0 to 255 Level in the low byte.
            val = DecodedHardwareOptions.trigger.analog.Source << 12;
            val |= DecodedHardwareOptions.trigger.analog.channel[0].Histereze << 8;
            val |= DecodedHardwareOptions.trigger.analog.channel[0].Level;
            if (!usbFX2.Write(FpgaConst.Address.CS_ANALOG0, val))
                return SetErrorMessage(Message_CyUSBError);
            val = 0;
            val = DecodedHardwareOptions.trigger.analog.Source << 12;
            val |= DecodedHardwareOptions.trigger.analog.channel[1].Histereze << 8;
            val |= DecodedHardwareOptions.trigger.analog.channel[1].Level;
            if (!usbFX2.Write(FpgaConst.Address.CS_ANALOG1, val))
                return SetErrorMessage(Message_CyUSBError);
            // Only PG modes send the PG divider and the pattern. WriteInternalRAM changes the
            // control word while loading and writes it back at the end.
            if (DecodedHardwareOptions.IsPG)
            {
                if (!usbFX2.Write(10, DecodedHardwareOptions.pg.divider))
                    return SetErrorMessage(Message_CyUSBError);
                if (!WriteInternalRAM())
                    return SetErrorMessage(Message_CyUSBError);
            }
            return true;
        }

        private Boolean CheckNewTriggerLevel(OptionBag HOpts)
        {
            int val;
            // The request fields are read and cleared under oplocker. When the new level equals
            // StartTriggerLevel, the method returns before clearing, so the request flag stays set
            // and is seen again on the next poll.
            lock (oplocker)
            {
                if (!IsNewTriggerLevelRequested)
                    return true;
                if (NewTriggerLevel == StartTriggerLevel)
                    return true;
                val = StartTriggerLevel = NewTriggerLevel;
                IsNewTriggerLevelRequested = false;
            }
            // The level goes into the caller's bag as channel 0's AnalogTriggerLevel, so a later
            // DecodeOptions on that bag keeps it. SetAnalogTrigerLevel then recomputes both Level
            // fields, and all registers are rewritten, not only the analog ones.
            HOpts.SetOption("AnalogTriggerLevel", 0, val);
            SetAnalogTrigerLevel(HOpts);
            return SetCaptureParameters();
        }

        private Boolean ReadStatus(ref int FpgaStatus)
        {
            // A failed read sets the error status text and returns false, which the capture loops
            // pass on as their own failure.
            return usbFX2.Read(FpgaConst.Address.CS_STATUS, out FpgaStatus) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean ReadExternalRAM()
        {
            // Puts 2 in the low bits of the control word, with the RAM sub mode cleared, before
            // the read. ExternalRamTest likewise writes 2 before its read and 1 before its write.
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.pg.Mode << 6) |
                                  2))
                return SetErrorMessage(Message_CyUSBError);
            return usbFX2.Read(FpgaConst.Address.CS_RAM, ref DecodedHardwareOptions.ram.ExtBuffer) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean ReadExternalRAM(int dlen)
        {
            // The stop address is read before the control word changes. ConvertBuffer later takes
            // its top two bits as the RAM mode and its low 30 bits as the address.
            if (!usbFX2.Read(FpgaConst.Address.CS_ADDRESS, out DecodedHardwareOptions.ram.StopPosition))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.pg.Mode << 6) |
                                  2))
                return SetErrorMessage(Message_CyUSBError);
            // Reads dlen words into ExtBuffer, which DecodeOptions keeps at least Size long;
            // MeasurementCaptureInternal passes Size.
            return usbFX2.Read(FpgaConst.Address.CS_RAM, ref DecodedHardwareOptions.ram.ExtBuffer, dlen) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean ReadLoggerExternalRAM(ref Byte[] Data, int dlen)
        {
            // dlen is passed through unchanged. The logger passes BufferIntSize together with an
            // array of BufferIntSize × 4 bytes.
            return usbFX2.Read(FpgaConst.Address.CS_RAM, ref Data, dlen) ? true : SetErrorMessage(Message_CyUSBError);
        }
        private Boolean WriteExternalRAM()
        {
            // Like the read, but with 1 in the low bits and ram.SubMode kept at bit 4; then the
            // whole ExtBuffer is sent to CS_RAM.
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.pg.Mode << 6) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  1))
                return SetErrorMessage(Message_CyUSBError);
            return usbFX2.Write(FpgaConst.Address.CS_RAM, ref DecodedHardwareOptions.ram.ExtBuffer) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean WriteInternalRAM()
        {
            // Sends the control word without PG mode bits, then the same word with 64 added, then
            // SequenceLenght pattern words to CS_IRAM0, then SequenceLenght − 2 to the same
            // address, and finally the first control word again. With the default length 64, the
            // count word is 62.
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 64 |
                                 (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_IRAM0, ref DecodedHardwareOptions.pg.IntBuffer, DecodedHardwareOptions.pg.SequenceLenght))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_IRAM0, DecodedHardwareOptions.pg.SequenceLenght - 2))
                return SetErrorMessage(Message_CyUSBError);
            return usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                   (DecodedHardwareOptions.ram.SubMode << 4) |
                                    DecodedHardwareOptions.ram.Mode) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean ReadInternalRAM()
        {
            // Uses the same two control words as WriteInternalRAM, then reads the whole IntBuffer
            // from CS_IRAM0.
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 64 |
                                 (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            return usbFX2.Read(FpgaConst.Address.CS_IRAM0, ref DecodedHardwareOptions.pg.IntBuffer) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean StopPosition()
        {
            // Reads address 14 into ram.StopPosition, the same field that ReadExternalRAM(int)
            // fills from CS_ADDRESS.
            return usbFX2.Read(14, out DecodedHardwareOptions.ram.StopPosition) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean ForceTriggerInternal()
        {
            // Both condition registers get 12 and then the decoded trigger codes back, so the
            // normal level conditions are in force when the method returns. The request flag is
            // cleared only after all four writes succeed.
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION0, (short)12))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION1, (short)12))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION0, DecodedHardwareOptions.trigger.mode[0].Value))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CONDITION1, DecodedHardwareOptions.trigger.mode[1].Value))
                return SetErrorMessage(Message_CyUSBError);
            IsForceTriggerRequested = false;
            return true;
        }

        private Boolean StartCaptureInternal()
        {
            // Pulses CS_CLR to 1 and back to 0 and writes 0 to the control word before restoring
            // it. It then sets the RUN bit, adding PATGEN for PG modes and LOGGER when the logger
            // is on.
            if (!usbFX2.Write(FpgaConst.Address.CS_CLR, 0x01))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_CLR, 0x00))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 0x00))
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                 (DecodedHardwareOptions.pg.Mode << 6) |
                                 (DecodedHardwareOptions.ram.SubMode << 4) |
                                  DecodedHardwareOptions.ram.Mode))
                return SetErrorMessage(Message_CyUSBError);
            int val = 0;
            val = FpgaConst.Control.RUN;
            if (DecodedHardwareOptions.IsPG)
                val |= FpgaConst.Control.PATGEN;
            if (DecodedHardwareOptions.IsLogger)
                val |= FpgaConst.Control.LOGGER;
            return usbFX2.Write(FpgaConst.Address.CS_RUN, val) ? true : SetErrorMessage(Message_CyUSBError);
        }

        private Boolean StopCaptureInternal()
        {
            // Endpoints are aborted and reset before RUN is cleared, and a failing step returns
            // false at once and skips the rest.
            if (!usbFX2.EndPointsAbort())
                return SetErrorMessage(Message_CyUSBError);
            if (!usbFX2.EndPointsReset())
                return SetErrorMessage(Message_CyUSBError);
            return usbFX2.Write(FpgaConst.Address.CS_RUN, 0) ? true : SetErrorMessage(Message_CyUSBError);
        }
        #endregion

        #region measurements

        private Boolean MeasurementCaptureInternal(DoWorkEventArgs dwea)
        {
            // Starts from the base class's FrozenOptions, writes them, starts the device and then
            // polls its status word without any sleep, so the loop runs at the pace of the USB
            // reads.
            OptionBag HOpts = base.FrozenOptions;
            int FpgaStatus = 0;
            SetStatusText(Strings.HardwareStatus_StartingMeasurements);
            DecodeOptions(HOpts);
            if (!SetCaptureParameters())
                return SetErrorMessage(Message_CyUSBError);
            if (!StartCaptureInternal())
                return SetErrorMessage(Message_CyUSBError);
            for (; ; )
            {
                if (captureWorker.CancellationPending)
                {
                    StopCaptureInternal();
                    dwea.Cancel = true;
                    SetStatusText(Strings.HardwareStatus_StopMeasurements);
                    return false;
                }
                if (!CheckNewTriggerLevel(HOpts))
                    return SetErrorMessage(Message_CyUSBError);
                if (!ReadStatus(ref FpgaStatus))
                    return SetErrorMessage(Message_CyUSBError);
                if (IsForceTriggerRequested)
                {
                    if (!ForceTriggerInternal())
                        return SetErrorMessage(Message_CyUSBError);
                }
                // The first status bit still clear decides the status text shown: pre-trigger,
                // level 1, level 2, post-trigger or delayed trigger.
                if ((FpgaStatus & FpgaConst.Status.PreTrig) == 0)
                {
                    SetStatusText(Strings.HardwareStatus_WaitingPreTrigger);
                }
                else if ((FpgaStatus & FpgaConst.Status.Trig0) == 0)
                {
                    // In AUTO mode a trigger is forced on every poll that finds level 1, or later
                    // level 2, not yet met.
                    if (DecodedHardwareOptions.Mode == (int)GeneralModeType.GENERALMODE_AUTO)
                        if (!ForceTriggerInternal())
                            return SetErrorMessage(Message_CyUSBError);
                    // Options changed while waiting for level 1 are decoded and written at once.
                    // Changes in later stages wait until the current measure is done.
                    if (base.HardwareContextInUse.HardwareOptions.IsDirty())
                    {
                        HOpts = base.HardwareContextInUse.HardwareOptions.CloneMe();
                        DecodeOptions(HOpts);
                        if (!SetCaptureParameters())
                            return SetErrorMessage(Message_CyUSBError);
                    }
                    SetStatusText(Strings.HardwareStatus_WaitingTriggerL1);
                }
                else if ((FpgaStatus & FpgaConst.Status.Trig1) == 0)
                {
                    if (DecodedHardwareOptions.Mode == (int)GeneralModeType.GENERALMODE_AUTO)
                        if (!ForceTriggerInternal())
                            return SetErrorMessage(Message_CyUSBError);
                    SetStatusText(Strings.HardwareStatus_WaitingTriggerL2);
                }
                else if ((FpgaStatus & FpgaConst.Status.PostTrig) == 0)
                {
                    SetStatusText(Strings.HardwareStatus_WaitingPostTrigger);
                }
                else if ((FpgaStatus & FpgaConst.Status.DelayTrig) == 0)
                {
                    SetStatusText(Strings.HardwareStatus_WaitingDelayedTrigger);
                }
                // A second status read, taken after any forced trigger, decides the beeper and the
                // completion test below.
                if (!ReadStatus(ref FpgaStatus))
                    return SetErrorMessage(Message_CyUSBError);
                // The beeper restarts on every poll that sees either trigger bit set, for as long
                // as the bit stays set.
                if ((FpgaStatus & FpgaConst.Status.Trig0) != 0 || (FpgaStatus & FpgaConst.Status.Trig1) != 0)
                    if (DecodedHardwareOptions.IsBeeper)
                    {
                        Beeper.Stop();
                        Beeper.Play();
                    }
				// finish reading ram, testing condition
                if ((FpgaStatus & FpgaConst.Status.PostTrig) != 0)
                {
                    // Data are read only when both the post-trigger and the delayed-trigger bits
                    // are set. Cancellation is checked before and after the RAM read, so no
                    // measure is built after a cancel.
                    if ((FpgaStatus & FpgaConst.Status.DelayTrig) != 0)
                    {
                        SetStatusText(Strings.HardwareStatus_ReadingData);
                        if (captureWorker.CancellationPending)
                        {
                            StopCaptureInternal();
                            dwea.Cancel = true;
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            return false;
                        }
                        if (!ReadExternalRAM(DecodedHardwareOptions.ram.Size))
                            return SetErrorMessage(Message_CyUSBError);
                        if (captureWorker.CancellationPending)
                        {
                            StopCaptureInternal();
                            dwea.Cancel = true;
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            return false;
                        }
                        // this should be prior to decoding RAM (ovvrwrite HOpts)
                        History[MeasurementNumber] = MeasureInit(HOpts);
                        // The device is stopped only after the measure is built, and the measure
                        // is published after the stop; the StartCaptureInternal call below starts
                        // the device again.
                        if (!StopCaptureInternal())
                            return SetErrorMessage(Message_CyUSBError);
                        // here we can break refreshing gui
                        HardwareContextInUse.Coordinator.NewMeasureReady(History[MeasurementNumber]);
                        if (captureWorker.CancellationPending)
                        {
                            dwea.Cancel = true;
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            return false;
                        }
                        // SINGLE returns true with the device stopped. Other modes reapply dirty
                        // options and restart, and a failed restart leaves the loop to report the
                        // USB error.
                        if (DecodedHardwareOptions.Mode == (int)GeneralModeType.GENERALMODE_SINGLE)
                        {
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            return true;
                        }
                        if (HardwareContextInUse.HardwareOptions.IsDirty())
                        {
                            HOpts = base.HardwareContextInUse.HardwareOptions.CloneMe();
                            DecodeOptions(HOpts);
                            if (!SetCaptureParameters())
                                return SetErrorMessage(Message_CyUSBError);
                        }
                        if (!StartCaptureInternal())
                            break;
                    }
                }
            }
            // Reached only through the failed restart above; every other exit returns inside the
            // loop.
            return SetErrorMessage(Message_CyUSBError);
        }

        private Boolean MeasurementLoggedCaptureInternal(DoWorkEventArgs dwea)
        {
			// this is logger
			// process of data acquisition and saving is controled by main process (gui) using LoggerState structure
			// logger is stoped if stop condition is set or stop logging command
			// logger is updating current state info without delay until next information is avaliable (not using refresh device timer)
			// this is also asynchronous task and it is controled using main gui threads (both device thread and gui are similar)
			// device thread is running the task in current implementation (using background worker) - GUI main thread only control and waits the device thread 
            OptionBag HOpts = base.FrozenOptions;
            int FpgaStatus = 0;
            // The device mode is read from the bag before decoding and is used only for the
            // trailer and the file stamp.
            long dmd = HOpts.IntItemOption("DeviceMode", this, OptionListKey.olkDeviceMode, null); // not for written
            SetStatusText(Strings.HardwareStatus_StartingMeasurements);
            DecodeOptions(HOpts);
            // prepare stop conditions
            Boolean StopCondition = DecodedHardwareOptions.lg.LogStopOnError;
            int StopMaxTime = DecodedHardwareOptions.lg.LogMaxTime;
            int StopMaxFileLen = DecodedHardwareOptions.lg.LogMaxFileLen;
            int RefreshGap = DecodedHardwareOptions.lg.LogRefreshGap;
            String LogFile = DecodedHardwareOptions.lg.LogFileName;
            double Gain0 = DecodedHardwareOptions.trigger.analog.channel[0].Range / 382.5; // ie 2v range and divider : 2v*1.5/256
            double Gain1 = DecodedHardwareOptions.trigger.analog.channel[1].Range / 382.5; // ie 2v range and divider : 2v*1.5/256
            // time is the start stamp used for the time limit and LogStartedTime; ChangedTime
            // marks the last refresh and starts equal to it.
            DateTime time = DateTime.Now;
            DateTime ChangedTime = time;
            DateTime CurrentTime = time;
            long BytesWriten = 0; // bytes in file after header (to write in FinishLogfile)
            long BuffersWriten = 0;
            long StopCond = 0;
            long FirstWrongBuffer = -1; // for semples out of range
            int PreviousStatus = -1;
            // loopstep is the value the LoggerToggle bit must have for the next buffer. It starts
            // at the bit itself and flips after each buffer, so buffers are taken on alternating
            // states of that bit.
            int loopstep = FpgaConst.Status.LoggerToggle;
            Boolean TestError = false;
            // File.Create replaces an existing file of that name and throws if it cannot be
            // created. The options bag is saved first, and its end position is kept as the header
            // length for the trailer.
            Stream str = File.Create(LogFile);
            HOpts.Save(str); // put options in the beginning of the file
            long HeaderStopPosition = str.Position; // update info in the end
            BinaryWriter bw = new BinaryWriter(str); // use larger blocks for 'data'
            // Each buffer is half the capture RAM: Size 262144 gives 131072 words, 524288 data
            // bytes and records of 524300 bytes with the three int fields.
            int BufferIntSize = DecodedHardwareOptions.ram.Size >> 1;
            byte[] Data = new byte[BufferIntSize * 4];
            Boolean RefreshFlag = false;
            // logger state is read and updated (writter once) by other threads, not by the device thread - we must lock variables in the concurrent way
            Boolean metalocker = false;
            // The local copy of currentLoggerState makes Enter and Exit use the same object; the
            // same pattern repeats at each update below.
            LoggerState stlocker = currentLoggerState;
            try
            {
                Monitor.Enter(stlocker, ref metalocker);
                currentLoggerState.BufferSize = BufferIntSize;
                currentLoggerState.LogFileName = LogFile;
                currentLoggerState.LogMaxFileLen = StopMaxFileLen;
                currentLoggerState.LogMaxTime = StopMaxTime;
                currentLoggerState.LogRefreshGap = RefreshGap;
                currentLoggerState.LogStartedTime = time;
                Tuple<int, int> ctag = (Tuple<int, int>)HOpts.GetItemOption("SamplingClock", this, OptionListKey.olkSamplingRates, null);
                // Item1 of the sampling entry is the rate in Hz. The AUX entry has 0, so GIFValue
                // is used instead.
                currentLoggerState.SamplingRate = ctag.Item1;
                if (currentLoggerState.SamplingRate == 0.0)
                    currentLoggerState.SamplingRate = HOpts.IntOption("GIFValue");
                currentLoggerState.LoggingActive = true; // logger stops, when this value is false
                currentLoggerState.BuffersWriten = BuffersWriten;
                currentLoggerState.BytesWriten = BytesWriten;
                currentLoggerState.ErrorsFound = TestError;
                currentLoggerState.FirstWrongBuffer = FirstWrongBuffer;
                currentLoggerState.LogCurrentTime = CurrentTime;
                currentLoggerState.StopCondition = StopCond;
            }
            finally
            {
                if (metalocker)
                    Monitor.Exit(stlocker);
            }
            // here we start logger; a failed start finishes the file like any USB failure below
            if (!SetCaptureParameters())
            {
                // Stop-condition bits as this method sets them: 1 for an error found with
                // LogStopOnError, 2 for file length reached, 4 for time reached, 8 for user cancel
                // and 16 for a USB failure. FinishLogfile adds 0x8000 when errors were found.
                StopCond |= 16;
                FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                return SetErrorMessage(Message_CyUSBError);
            }
            if (!StartCaptureInternal())
            {
                StopCond |= 16;
                FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                return SetErrorMessage(Message_CyUSBError);
            }
            // logger loop is finished by Stop conditions or stop command in global thread 
            for (; ; ) // measurement loop        
            {
                // stop on user command
                if (captureWorker.CancellationPending)
                {
                    StopCaptureInternal();
                    dwea.Cancel = true;
                    SetStatusText(Strings.HardwareStatus_StopMeasurements);
                    StopCond |= 8;
                    FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                    return false;
                }
                // fetch status
                if (!ReadStatus(ref FpgaStatus))
                {
                    StopCond |= 16;
                    FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                    return SetErrorMessage(Message_CyUSBError);
                }
                // A buffer is processed only when the status word has changed and its LoggerToggle
                // bit equals loopstep. PreviousStatus is updated only then, so repeats of the same
                // status are skipped.
                if (PreviousStatus != FpgaStatus)
                {
                    if ((FpgaStatus & FpgaConst.Status.LoggerToggle) == loopstep) // prepare for next loop 
                    {
                        PreviousStatus = FpgaStatus;
                        loopstep ^= FpgaConst.Status.LoggerToggle;
                        SetStatusText(Strings.HardwareStatus_ReadingData);
                        // finish reading ram, testing condition
                        if (!TestError && (FpgaStatus & FpgaConst.Status.LoggerError) != 0) // flag is once updated, so we can use mirror variable
                        {
                            // FirstWrongBuffer is the zero-based index of the buffer about to be
                            // written when the error flag first appears.
                            TestError = true;
                            FirstWrongBuffer = BuffersWriten;
                            metalocker = false;
                            LoggerState lgs = currentLoggerState;
                            try
                            {
                                Monitor.Enter(lgs, ref metalocker);
                                currentLoggerState.ErrorsFound = TestError;
                                currentLoggerState.FirstWrongBuffer = FirstWrongBuffer;
                            }
                            finally
                            {
                                if (metalocker)
                                    Monitor.Exit(lgs);
                            }
                        }
                        // check time and file len from logger state : LogMaxFileLen,LogMaxTime, LogRefreshGap
                        CurrentTime = DateTime.Now; // to store information for interface
                        TimeSpan ts = CurrentTime - time;
                        if (StopCondition) // checkbox
                        {
                            if (TestError)
                                StopCond |= 1;
                        }
                        if (StopMaxFileLen != 0) // value set or 0 to disable
                        {
                            // Length is measured in whole MiB by integer division, so
                            // LogMaxFileLen 100 stops once BytesWriten reaches 104857600.
                            if ((BytesWriten / (1024 * 1024)) >= StopMaxFileLen)
                                StopCond |= 2;
                        }
                        if (StopMaxTime != 0) // value set or 0 to disable
                        {
                            // Time counts from the start stamp taken before the device was
                            // started, so LogMaxTime 60 stops at the first buffer seen 60 s or
                            // more later.
                            if (ts.TotalSeconds >= StopMaxTime)
                                StopCond |= 4;
                        }
                        // stopping the logger here, because we do not need more data
                        if (StopCond != 0)
                        {
                            // Stop checks run before the buffer is read, so the buffer whose
                            // arrival triggered the stop is not written to the file.
                            if (!StopCaptureInternal())
                            {
                                StopCond |= 16;
                                FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                                return SetErrorMessage(Message_CyUSBError);
                            }
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                            return true;
                        }
                        // read raw data
                        if (!ReadLoggerExternalRAM(ref Data, BufferIntSize))
                        {
                            StopCond |= 16;
                            FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                            return SetErrorMessage(Message_CyUSBError);
                        }
                        // write raw data (remember !!file len
                        bw.Write(1);
                        // Each record is the int 1, the status word, the word count and the raw
                        // bytes, all little-endian, so BytesWriten adds 12 bytes plus 4 per word.
                        bw.Write(FpgaStatus);
                        bw.Write(BufferIntSize);
                        bw.Write(Data);
                        BytesWriten += 3 * 4 + BufferIntSize * 4; // size + flags
                        BuffersWriten++;
                        metalocker = false;
                        LoggerState dtlocker = currentLoggerState;
                        try
                        {
                            Monitor.Enter(dtlocker, ref metalocker);
                            currentLoggerState.BuffersWriten = BuffersWriten;
                            currentLoggerState.BytesWriten = BytesWriten;
                            currentLoggerState.ErrorsFound = TestError;
                            currentLoggerState.FirstWrongBuffer = FirstWrongBuffer;
                            currentLoggerState.LogCurrentTime = CurrentTime;
                            currentLoggerState.StopCondition = StopCond;
                        }
                        finally
                        {
                            if (metalocker)
                                Monitor.Exit(dtlocker);
                        }
                        // update refresh data, if this is time to refresh!!, update LogRefreshTime 
                        if (RefreshFlag)
                        {
                            // A refresh spans two buffers: the gap check below fills the first
                            // half of ExtBuffer from one buffer, and the next buffer fills the
                            // second half here and publishes a measure of both.
                            for (int cp = 0; cp < BufferIntSize; cp++)
                            {
                                // Bytes are combined little-endian, so 01 02 03 04 becomes
                                // 0x04030201. A top byte of 0x80 or more yields a negative int,
                                // the same bits as the raw word.
                                int val = Data[4 * cp + 3] << 24;
                                val |= Data[4 * cp + 2] << 16;
                                val |= Data[4 * cp + 1] << 8;
                                val |= Data[4 * cp];
                                DecodedHardwareOptions.ram.ExtBuffer[BufferIntSize + cp] = val; // fill second part
                            }
                            // convert
                            Measure measure = MeasureInit(HOpts); // inefficient, but ok for moderate refresh rate
                            HardwareContextInUse.Coordinator.NewMeasureReady(measure);
                            ChangedTime = CurrentTime; // measure conversion time... but tipically done now, so short
                            RefreshFlag = false; // make one-time refresh
                        }
                        else
                        {
                            // With RefreshGap 0 no refresh ever starts. Otherwise the first half
                            // is filled once the gap since the last publication, or since the
                            // start, has passed.
                            ts = CurrentTime - ChangedTime;
                            if (RefreshGap != 0) // if gap value set or 0 to disable refresh
                            {
                                if (ts.TotalSeconds >= RefreshGap)
                                {
                                    for (int cp = 0; cp < BufferIntSize; cp++)
                                    {
                                        int val = Data[4 * cp + 3] << 24;
                                        val |= Data[4 * cp + 2] << 16;
                                        val |= Data[4 * cp + 1] << 8;
                                        val |= Data[4 * cp];
                                        DecodedHardwareOptions.ram.ExtBuffer[cp] = val; // fill first part
                                    }
                                    RefreshFlag = true;
                                }
                            }
                        }
                        // stop on user command
                        if (captureWorker.CancellationPending)
                        {
                            StopCaptureInternal();
                            dwea.Cancel = true;
                            SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            StopCond |= 8;
                            FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                            return false;
                        }
                        // restart the logger
                        if (!usbFX2.Write(0, (DecodedHardwareOptions.pg.SubMode << 9) |
                                             (DecodedHardwareOptions.pg.Mode << 6) |
                                             (DecodedHardwareOptions.ram.SubMode << 4) |
                                              DecodedHardwareOptions.ram.Mode))
                        {
                            // Rewriting the control word restarts the logger for the next buffer.
                            // On failure the file is finished and the loop is left for the USB
                            // error return.
                            StopCond |= 16;
                            FinishLogfile(bw, HeaderStopPosition, BuffersWriten, BytesWriten, BufferIntSize, StopCond, dmd, Gain0, Gain1);
                            break;
                        }
                    }
                }
            }
            // Reached only through the failed restart, and the file has already been finished
            // there.
            return SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Appends a fixed 240-byte trailer after the last record, little-endian as BinaryWriter
        /// always writes. It holds 7 zero doubles, Gain0, Gain1, the sample rate (byte 72 of the
        /// trailer) and 8 zero longs. Then follow 12 longs: HardwareType, FirstWrongBuffer, header
        /// length, buffer count, byte count, words per buffer, stop condition, device mode, 1 and
        /// three marker values.
        /// </summary>
        private void FinishLogfile(BinaryWriter bw, long spos, long bufsw, long bytesw, long bufsize, long stopcnd, long dmd, double Gain0, double Gain1)
        {
            // StopCond keeps the bits without 0x8000 for the logger state, while the trailer
            // receives 0x8000 added when the shared state reports errors.
            long StopCond = stopcnd; // for dialog content change test in gui
            long zerolong = 0;
            double zerovalue = 0.000;
            // The sample rate and the first wrong buffer come from currentLoggerState, not from
            // the arguments.
            double SampleRate = currentLoggerState.SamplingRate;
            long FirstWrongBuffer = currentLoggerState.FirstWrongBuffer;
            if (currentLoggerState.ErrorsFound)
                stopcnd |= 0x8000;
            for (int k = 0; k <= 6; k++)      // 7 * 8 = 56 free bytes
                bw.Write(zerovalue);
            bw.Write(Gain0);
            bw.Write(Gain1);
            bw.Write(SampleRate);            // 72
            for (int k = 0; k <= 7; k++)      // 8 * 8 = 64 bytes free                      
                bw.Write(zerolong);
            bw.Write((long)HardwareType);     // hardware type, matched by LoggerData
            bw.Write(FirstWrongBuffer);       //
            bw.Write(spos);                   // off 120 stop position
            bw.Write(bufsw);                  // off 128 converted buffer in file
            bw.Write(bytesw);                 //
            bw.Write(bufsize);                // off 144 int (sample) len
            bw.Write(stopcnd);                //
            bw.Write(dmd);                    // off 160
            bw.Write(Constants.LogFileVersion); // off 168
            bw.Write(Constants.MagicLog3);    // off 176 file mark
            bw.Write(Constants.MagicLog2);    // off 184
            bw.Write(Constants.MagicLog1);    // off 192
            // Closing the writer also closes the underlying log stream, and the stamp helper then
            // receives only the file name.
            bw.Close();
            // add file description:
            Helpers.WriteOwnFileStamp(currentLoggerState.LogFileName, Helpers.GenFileStamp(Strings.FileLogStampFormat, this, (DeviceModeType)dmd));
            // The final counts are published under the logger state lock, so readers see totals
            // that match the trailer.
            bool metalocker = false; // update logger state
            LoggerState updtlocker = currentLoggerState;
            try
            {
                Monitor.Enter(updtlocker, ref metalocker);
                currentLoggerState.BuffersWriten = bufsw;
                currentLoggerState.BytesWriten = bytesw;
                currentLoggerState.LogCurrentTime = DateTime.Now;
                currentLoggerState.StopCondition = StopCond;
            }
            finally
            {
                if (metalocker)
                    Monitor.Exit(updtlocker);
            }
        }

        private Measure MeasureInit(OptionBag opts)
        {
            double Gain0 = DecodedHardwareOptions.trigger.analog.channel[0].Range / 382.5; // ie 2v range and divider : 2v*1.5/256
            double Gain1 = DecodedHardwareOptions.trigger.analog.channel[1].Range / 382.5; // ie 2v range and divider : 2v*1.5/256
            int RamSize = DecodedHardwareOptions.ram.Size;
            // The saturation limits match the raw extremes in ConvertBuffer: value 255 gives (255
            // − 127) × gain = 128 × gain, and value 0 gives −127 × gain. With Range 20000 the gain
            // is about 52.29, so 128 × gain is about 6693.
            SaturationHigh = new double[] { 128 * Gain0, 128 * Gain1 };
            SaturationLow = new double[] { -127 * Gain0, -127 * Gain1 };
            DigitalBufferLength = 0;
            // BufferSize is a base member that ConvertBuffer uses for allocation. The 2xRam
            // digital and analog modes double it because each word holds two samples. Modes not
            // listed leave DigitalBufferLength at 0 and BufferSize unchanged.
            switch ((DeviceModeType)DecodedHardwareOptions.DeviceMode)
            {
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    DigitalBufferLength = BufferSize = RamSize << 1;
                    break;
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    BufferSize = RamSize << 1;
                    break;
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    DigitalBufferLength = BufferSize = RamSize;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    DigitalBufferLength = BufferSize = RamSize;
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    DigitalBufferLength = BufferSize = RamSize;
                    break;
            }
            // GetMeasure comes from the base class. The measure is filled from ExtBuffer and Size
            // with the decoded device mode, and IsDemo makes ConvertBuffer leave it zero.
            Measure measure = GetMeasure();
            ConvertBuffer(opts, DecodedHardwareOptions.ram.ExtBuffer, DecodedHardwareOptions.ram.Size, Gain0, Gain1, DecodedHardwareOptions.IsDemo, DecodedHardwareOptions.DeviceMode, false, measure);
            return measure;
         }

        public override void ConvertBuffer(OptionBag opts, int[] rawData, int ramSize, double gain0, double gain1,
            Boolean isDemo, int devMode, Boolean logview, Measure measure)
        {
            // Unpacks raw RAM words into the measure's analog and digital buffers by device mode.
            // The arrays are sized by BufferSize, so it must be at least the number of samples
            // produced: ramSize, or twice that in 2xRAM modes.
            int val; // local var on raw data conv
            double[] achb0 = null, achb1 = null;
            int[] chb = null;
            int StopPosition = DecodedHardwareOptions.ram.StopPosition;
            // Only ramMode 0 and 1 are unpacked below. For 2 or 3 the 2xRAM analog and digital
            // buffers stay all zero, except the digital one with ram.Mode 5, which ignores ramMode.
            int ramMode = (StopPosition >> 30) & 3;
            // Worked case: ramSize 1000 and a raw stop of 0x40000000 | 300 give ramMode 1 and
            // (1000 − 1073742124) & 0x3FFFFFFF = 700, the same as 1000 − 300, because the mask
            // drops the mode bits.
            StopPosition = (ramSize - StopPosition) & 0x3FFFFFFF;
            int idx;
            // In demo the buffers are allocated and attached to the measure but never filled.
            Boolean conv = !isDemo;
            // Device modes without a case leave the measure untouched.
            switch ((DeviceModeType)devMode)
            {
                case DeviceModeType.dmtBasicAx2Dx16Rx1:
                case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
                case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
                    achb0 = new double[BufferSize];
                    achb1 = new double[BufferSize];
                    chb = new int[BufferSize];
                    measure.AnalogBuffer[0] = achb0;
                    measure.AnalogBuffer[1] = achb1;
                    measure.DigitalBuffer.Add(chb);
                    if (conv)
                    {
                        // Each word holds channel A in bits 16 to 23, channel B in bits 24 to 31
                        // and 16 digital channels in bits 0 to 15. A raw 0 or 255 marks
                        // over-range, and raw 200 at gain 52.29 gives 73 × 52.29, about 3817.
                        for (int i = 0; i < ramSize; i++)
                        {
                            val = rawData[i] >> 16;
                            val &= 0xFF;
                            if (val == 0xFF || val == 0)
                                measure.AnalogOverRange[0] = true;
                            achb0[i] = (val - 127) * gain0;
                            val = rawData[i] >> 24;
                            val &= 0xFF;
                            if (val == 0xFF || val == 0)
                                measure.AnalogOverRange[1] = true;
                            achb1[i] = (val - 127) * gain1;
                            val = rawData[i];
                            val &= 0xFFFF;
                            chb[i] = val;
                        }
                    }
                    break;
                case DeviceModeType.dmtBasicAx2Dx0Rx2:
                    achb0 = new double[BufferSize];
                    achb1 = new double[BufferSize];
                    measure.AnalogBuffer[0] = achb0;
                    measure.AnalogBuffer[1] = achb1;
                    idx = 0;
                    if (conv && (ramMode == 0 || ramMode == 1))
                    {
                        // each raw word holds two sample pairs: the low and the high half word
                        int outer = ramMode == 0 ? 0 : 16;
                        int inner = 16 - outer;
                        // Output order for ramMode 0 with ramSize 4 and StopPosition 1: low half
                        // of word 0, high halves of words 1 to 3, high half of word 0, low halves
                        // of words 1 to 3; ramMode 1 swaps low and high. Each half word holds A in
                        // its low byte and B in its high byte.
                        for (int seg = 0; seg < 4; seg++)
                        {
                            int from = (seg & 1) == 0 ? 0 : StopPosition;
                            int to = (seg & 1) == 0 ? StopPosition : ramSize;
                            int shift = (seg == 0 || seg == 3) ? outer : inner;
                            for (int j = from; j < to; j++)
                            {
                                val = (rawData[j] >> shift) & 0xFF;
                                if (val == 0xFF || val == 0)
                                    measure.AnalogOverRange[0] = true;
                                achb0[idx] = (val - 127) * gain0;
                                val = (rawData[j] >> (shift + 8)) & 0xFF;
                                if (val == 0xFF || val == 0)
                                    measure.AnalogOverRange[1] = true;
                                achb1[idx] = (val - 127) * gain1;
                                idx++;
                            }
                        }
                    }
                    break;
                case DeviceModeType.dmtStandardAx0Dx16Rx2:
                    chb = new int[BufferSize];
                    measure.DigitalBuffer.Add(chb);
                    if (conv)
                    {
                        idx = 0;
                        // SetModeForExtRam picks mode 5 for the 2xRAM digital mode at SamplingClock 0.
                        // In that mode each word holds two samples in time order, low half first, and
                        // no stop-position reordering is applied.
                        if (DecodedHardwareOptions.ram.Mode == 5)
                        {
                            for (int i = 0; i < ramSize; i++)
                            {
                                chb[idx++] = rawData[i] & 0xFFFF;
                                chb[idx++] = (rawData[i] >> 16) & 0xFFFF;
                            }
                            break;
                        }
                        // The same four-segment order as the 2xRAM analog case, using 16-bit
                        // halves as digital samples.
                        switch (ramMode)
                        {
                            case 0:
                                for (int j = 0; j < StopPosition; j++)
                                    chb[idx++] = rawData[j] & 0xFFFF;
                                for (int j = StopPosition; j < ramSize; j++)
                                    chb[idx++] = (rawData[j] >> 16) & 0xFFFF;
                                for (int j = 0; j < StopPosition; j++)
                                    chb[idx++] = (rawData[j] >> 16) & 0xFFFF;
                                for (int j = StopPosition; j < ramSize; j++)
                                    chb[idx++] = rawData[j] & 0xFFFF;
                                break;
                            case 1:
                                for (int j = 0; j < StopPosition; j++)
                                    chb[idx++] = (rawData[j] >> 16) & 0xFFFF;
                                for (int j = StopPosition; j < ramSize; j++)
                                    chb[idx++] = rawData[j] & 0xFFFF;
                                for (int j = 0; j < StopPosition; j++)
                                    chb[idx++] = rawData[j] & 0xFFFF;
                                for (int j = StopPosition; j < ramSize; j++)
                                    chb[idx++] = (rawData[j] >> 16) & 0xFFFF;
                                break;
                        }
                    }
                    break;
                case DeviceModeType.dmtBasicAx0Dx32Rx1:
                    chb = new int[BufferSize];
                    if (conv)
                    {
                        // The 32-channel mode and both PG modes copy each raw word unchanged, so
                        // BufferSize must be at least ramSize.
                        for (int i = 0; i < ramSize; i++)
                            chb[i] = rawData[i];
                    }
                    measure.DigitalBuffer.Add(chb);
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
                    chb = new int[BufferSize];
                    if (conv)
                    {
                        for (int i = 0; i < ramSize; i++)
                            chb[i] = rawData[i];
                    }
                    measure.DigitalBuffer.Add(chb);
                    break;
                case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
                    chb = new int[BufferSize];
                    if (conv)
                    {
                        for (int i = 0; i < ramSize; i++)
                            chb[i] = rawData[i];
                    }
                    measure.DigitalBuffer.Add(chb);
                    break;
            }
        }
        #endregion mblocks

        #endregion

        #region tests

        /// <summary>
        /// benefits: easy access (and consistency)
        /// </summary>
        private Boolean SetTestErrorMessage(String txt)
        {
            // null resets TestResults and returns true. Any other text is appended on a new line
            // and false is returned, so return SetTestErrorMessage(...) marks a failed test.
            if (txt == null)
            {
                TestResults = "";
                return true;
            }
            if (String.IsNullOrWhiteSpace(TestResults))
                TestResults = txt;
            else
                TestResults += "\r\n" + txt;
            return false;
        }

        /// <summary>
        /// page for testing device
        /// </summary>
        private Boolean InterfaceTest(Action<string> progress, params object[] TestParameters)
        {
            // feed back the testdata and check return - test FX2 to fpga comm
            int testdata = (int)TestParameters[0];
            // The first test parameter must be a boxed int. It is written to CS_TEST and read back
            // from the same address, the test passes only on an exact match, and the report also
            // lists the value read.
            SetTestErrorMessage(null);
            int passdata = 0;
            passdata = testdata + 1;
            if (usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(FpgaConst.Address.CS_TEST, testdata))
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Read(FpgaConst.Address.CS_TEST, out passdata))
                return SetTestErrorMessage(Message_CyUSBError);
            bool ok = passdata == testdata;
            SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "InterfaceTest", ok ? Strings.ServiceTestFinishedOk : String.Format(Strings.ServiceTestFinishedErr, 1)));
            SetTestErrorMessage(String.Format(Strings.ServiceTestInterfaceTestResult, passdata));
            return ok;
        }

        /// <summary>
        /// page for testing device
        /// </summary>
        private Boolean ExternalRamTest(Action<string> progress, params object[] TestParameters)
        {
            // write and read data to external RAM - test connection FX2-RAM fpga part
            int dt = (int)TestParameters[0]; /// kind
            // TestParameters holds the pattern kind and the word count, both boxed ints. A count
            // of 0 or less fails before the results are reset.
            int len = (int)TestParameters[1]; /// length
            if (len <= 0)
                return SetTestErrorMessage(String.Format(Strings.ServiceTestRAMWrongDataLength));
            SetTestErrorMessage(null);
            int[] testdata = new int[len];
            int[] passdata = new int[len];
            Boolean formatok = false;
            if (usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);
            if (dt == 0) // simple index
            {
                formatok = true;
                for (int i = 0; i < len; i++)
                    testdata[i] = i;
            }
            if (dt == 1) // random value
            {
                formatok = true;
                // Random.Next(int.MinValue, int.MaxValue) never returns int.MaxValue, and each run
                // uses a new generator.
                var rnd = new Random();
                for (int i = 0; i < len; i++)
                    testdata[i] = rnd.Next(int.MinValue, int.MaxValue);
            }
            if (dt == 2) // bit shifts
            {
                formatok = true;
                // C# takes the shift count modulo 32, so the pattern repeats every 32 words: index
                // 31 gets int.MinValue, and index 32 gets 1 again.
                for (int i = 0; i < len; i++)
                    testdata[i] = unchecked(1 << i);
            }
            if (!formatok)
                return SetTestErrorMessage(String.Format(Strings.ServiceTestRAMWrongTestType));
            // The size register gets RamSize at bit 22 and the count itself. Control word 0 then 1
            // precedes the write, and 0 then 2 precedes the read.
            if (!usbFX2.Write(FpgaConst.Address.CS_SIZE, (usedDeviceInfo.RamSize << 22) |
                                                         len))
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 0))
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 1))
                return SetTestErrorMessage(Message_CyUSBError);
            // progress is invoked here, so it must not be null for this test, unlike
            // InterfaceTest, which never calls it.
            progress.Invoke(String.Format(Strings.MsgProgressTest, 10));
            if (!usbFX2.Write(FpgaConst.Address.CS_RAM, ref testdata))
                return SetTestErrorMessage(Message_CyUSBError);
            progress.Invoke(String.Format(Strings.MsgProgressTest, 90));
            if (!usbFX2.Write(0, 0))
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Write(0, 2))
                return SetTestErrorMessage(Message_CyUSBError);
            if (!usbFX2.Read(FpgaConst.Address.CS_RAM, ref passdata))
                return SetTestErrorMessage(Message_CyUSBError);
            Boolean ok = true;
            int errcount = 0;
            // Up to 50 mismatches are listed one per line. The 51st ends the test at once with a
            // summary, and any mismatch makes the result false.
            for (int i = 0; i < len; i++)
            {
                if (testdata[i] != passdata[i])
                {
                    errcount++;
                    if (errcount > 50)
                        return SetTestErrorMessage(String.Format(Strings.ServiceTestMoreErrors, String.Format(Strings.ServiceTestFinishedErr, errcount)));
                    ok = SetTestErrorMessage(String.Format(Strings.ServiceTestRAMVerificationErrors, i, testdata[i], passdata[i]));
                }
            }
            if (ok)
                SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "ExternalRamTest", Strings.ServiceTestFinishedOk));
            return ok;
        }

        #endregion
    }
}
