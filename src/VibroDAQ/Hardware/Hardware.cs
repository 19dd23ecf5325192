/*
 * Drives a two-channel balancing acquisition device through usbFX2, and simulates capture timing
 * when usbFX2 is null. Fixed option tables feed GetOptionList and GetDefaultOptions. DecodeOptions
 * turns an OptionBag into fields, gains and the five-byte DeviceMessage, whose bytes the index
 * properties alias. CaptureWorker_DoWork runs on the capture BackgroundWorker: the normal path
 * sends parameters, starts, polls status, reads two RAM banks and stores each result as a Measure
 * in History, while the logger path writes status records to a file that FinishLogfile closes.
 * Service tests, firmware writes and sensor uploads reuse the same MessageSend overloads, and
 * oplocker guards the in-use context and the stop request.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.MeasureExtraData;
using Infrastructure.Resources;

using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using Unity;

namespace VibroDAQ.Hardware
{
    using Infrastructure.Base;
    using Infrastructure.Calculations.Enums;
    using Infrastructure.Events;
    using Infrastructure.Interfaces;

    /// <summary>
    /// Implements IVibroHardware on top of HardwareBase; History, MeasurementNumber, BufferSize,
    /// Gain, the saturation arrays and the capture worker are not declared here and come from the
    /// base.
    /// </summary>
    public class Hardware : HardwareBase, IVibroHardware
    {
        /// <summary>
        /// Reported through okHardwareType and written as an Int64 into every log-file footer.
        /// </summary>
        private const Int32 HardwareType = 4;
        private const Boolean FPGAPresentInHardware = false;

        /// <summary>
        /// With zero digital channels the digital loop in GetDefaultOptions runs no iterations, and
        /// GetOption reports 0 for okDigitalChannelsMaxCount.
        /// </summary>
        private const Int32 DigitalChannelsMaxCount = 0;
        /// <summary>
        /// Two analog channels match the two RAM banks read per capture, the two Gain entries and
        /// the two-slot FftWindow.
        /// </summary>
        private const Int32 AnalogChannelsMaxCount = 2;
        private const Int32 PGChannelsMaxCount = 0;
        /// <summary>
        /// GetDefaultOptions writes one set of level defaults per level, at indexes 0 and 1.
        /// </summary>
        private const Int32 LevelsMaxCount = 2;

        /// <summary>
        /// Demo timing: each step sleeps DemoTime/DemoSteps = 100 ms, and steps 1 to 5 report
        /// (int)(100*i/6), which gives 16, 33, 50, 66 and 83 percent; 100 is never reported.
        /// </summary>
        private const Int32 DemoSteps = 6;
        private const Int32 DemoTime = 600;

        private const Double AUXDividerResolutionFactor = 1 * 5.0e-9; // 5 ns

        /// <summary>
        /// Request code for every plain command; the command number travels in the value field.
        /// </summary>
        private const Byte CommandDevice = 188;
        /// <summary>
        /// Request code for the single-byte GPIF control writes in MessageSend.
        /// </summary>
        private const Byte CommandGpif = 185;

        /// <summary>
        /// Each cache is built on its first request by GetOptionList, and the same instance is then
        /// handed out whenever forceclone is false.
        /// </summary>
        private OptionList mSamplingRates;
        private OptionList mCaptureMode;
        private OptionList mFftBufLengths;
        private OptionList mChannelDisplaySets;
        private OptionList mFftChannelDisplaySets;
        private OptionList mDeviceMode;
        private OptionList mLevelCondition;
        private OptionList mChannelGain;
        private OptionList mBufferSizes;
        /// <summary>
        /// Full-scale value per gain index, in ChannelGain order (5.0, 2.5, 1.0 V). DecodeOptions
        /// divides by 32767, so a sample of 32767 converts to exactly this value. An
        /// AnalogChannelGain index above 2 throws IndexOutOfRangeException.
        /// </summary>
        private readonly Double[] analogRange = new[] { 5.0E3, 2.5E3, 1.0E3 };

        private readonly Int32[] flashSensor = new Int32[4];
        /// <summary>
        /// Updated by ReadBalanceData after each capture from two big-endian bytes, and copied into
        /// each Measure by GetMeasure.
        /// </summary>
        private Int32 syncCount = 1;
        private Int32 syncAddress = 1;
        /// <summary>
        /// DecodeOptions sets 45 when the TestShift option is 0 and 90 for any other value.
        /// </summary>
        private Int32 headTestShift = 45;
        /// <summary>
        /// Either 1 or 2, chosen by SetMeasureParameter from the device mode; when refining,
        /// VibroSessionClear keeps planesCount + 1 runs.
        /// </summary>
        private Int32 planesCount = 2;
        private Int32 vectorSplitCount = 1;
        /// <summary>
        /// DecodeOptions fills slots 0 to 3 from SensorA to SensorD. GetMeasure gives each Measure
        /// its own clone, so a later decode doesn't alter stored runs.
        /// </summary>
        private readonly Int32[] planeSensor = new Int32[BalancePlane.MaxCount];

        /// <summary>
        /// Resolved once in the constructor and indexed by FlashSpiSensorsDataBaseSend.
        /// </summary>
        private readonly SensorDB sensorBase;

        private Tuple<Int32, Int32> Rate;

        /// <summary>
        /// Reset by RunTest, grown line by line by SetTestErrorMessage, and handed back through
        /// RunTest's TestInfo.
        /// </summary>
        private String TestResults;

        /// <summary>
        /// The payload's first item is the rate in Hz. The "1 kHz" entry shares code 6 with "2
        /// kHz".
        /// </summary>
        private static readonly OptionItem[] SamplingRates =
            {
                new OptionItem(OptionListKey.olkSamplingRates, 110, new Tuple<String, String>("200", "kHz"), new Tuple<Int32, Int32>(200000, 0), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 120, new Tuple<String, String>("100", "kHz"), new Tuple<Int32, Int32>(100000, 1), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 130, new Tuple<String, String>("50", "kHz"), new Tuple<Int32, Int32>(50000, 2), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 140, new Tuple<String, String>("20", "kHz"), new Tuple<Int32, Int32>(20000, 3), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 150, new Tuple<String, String>("10", "kHz"), new Tuple<Int32, Int32>(10000, 4), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 160, new Tuple<String, String>("5", "kHz"), new Tuple<Int32, Int32>(5000, 5), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 170, new Tuple<String, String>("2", "kHz"), new Tuple<Int32, Int32>(2000, 6), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 180, new Tuple<String, String>("1", "kHz"), new Tuple<Int32, Int32>(1000, 6), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 190, new Tuple<String, String>("500", "Hz"), new Tuple<Int32, Int32>(500, 7), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 200, new Tuple<String, String>("200", "Hz"), new Tuple<Int32, Int32>(200, 8), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 210, new Tuple<String, String>("100", "Hz"), new Tuple<Int32, Int32>(100, 9), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 220, new Tuple<String, String>("50", "Hz"), new Tuple<Int32, Int32>(50, 10), 0),
                new OptionItem(OptionListKey.olkSamplingRates, 230, new Tuple<String, String>("20", "Hz"), new Tuple<Int32, Int32>(20, 11), 0) 
                
            };

        /// <summary>
        /// The payloads are GeneralModeType values; SetGeneralMode turns anything other than REPEAT
        /// or SINGLE into AUTO.
        /// </summary>
        private static readonly OptionItem[] CaptureMode =
            {
                new OptionItem(OptionListKey.olkCaptureMode, 10, Strings.TabOptionsTxtGeneralModeAuto, (Int32)GeneralModeType.GENERALMODE_AUTO),
                new OptionItem(OptionListKey.olkCaptureMode, 20, Strings.TabOptionsTxtGeneralModeSingle, (Int32)GeneralModeType.GENERALMODE_SINGLE),
                new OptionItem(OptionListKey.olkCaptureMode, 30, Strings.TabOptionsTxtGeneralModeRepeat, (Int32)GeneralModeType.GENERALMODE_REPEAT)
            };

        private static readonly OptionItem[] FftBufLengths =
            {
                new OptionItem(OptionListKey.olkFftBufLengths, 10,    "256", 256, 31),
                new OptionItem(OptionListKey.olkFftBufLengths, 10,    "512", 512, 31),
                new OptionItem(OptionListKey.olkFftBufLengths, 10,  "1 024", 1024, 15),
                new OptionItem(OptionListKey.olkFftBufLengths, 10,  "2 048", 2048, 7),
                new OptionItem(OptionListKey.olkFftBufLengths, 10,  "4 096", 4096, 3),
                new OptionItem(OptionListKey.olkFftBufLengths, 10,  "8 192", 8192, 1),
                new OptionItem(OptionListKey.olkFftBufLengths, 10, "16 384", 16384, 0)
            };

        private static readonly OptionItem[] ChannelDisplaySets =
            {
                  new OptionItem(OptionListKey.olkChannelDisplaySet, 10, "A & B", 1, 1)
                , new OptionItem(OptionListKey.olkChannelDisplaySet, 20, "A", 2, 3)
                , new OptionItem(OptionListKey.olkChannelDisplaySet, 30, "B", 3, 1)
                , new OptionItem(OptionListKey.olkChannelDisplaySet, 40, "A + B", 4, 1)
                , new OptionItem(OptionListKey.olkChannelDisplaySet, 50, "B + A", 5, 1)
                , new OptionItem(OptionListKey.olkChannelDisplaySet, 60, "A = f(B)", 6, 0)
            };

        private static readonly OptionItem[] FftChannelDisplaySets =
            {
                  new OptionItem(OptionListKey.olkFftChannelDisplaySet, 10, "A & B", 1, 0)
                , new OptionItem(OptionListKey.olkFftChannelDisplaySet, 20, "A", 2, 2)
                , new OptionItem(OptionListKey.olkFftChannelDisplaySet, 30, "B", 3, 0)
            };

        /// <summary>
        /// SetMeasureParameter maps the Pl1 payload to one plane and the Pl2 payload to two.
        /// </summary>
        private static readonly OptionItem[] DeviceMode =
            {
                new OptionItem(OptionListKey.olkDeviceMode, 10, "1 plane balancing", DeviceModeType.dmtBasicAx2Dx0Rx2Pl1, 1),
                new OptionItem(OptionListKey.olkDeviceMode, 20, "2 planes balancing", DeviceModeType.dmtBasicAx2Dx0Rx2Pl2, 1)
            };

        private static readonly OptionItem[] LevelCondition =
            {
                new OptionItem(OptionListKey.olkLevelCondition, 10, "Edge", LevelConditionType.Edge, 1),
                new OptionItem(OptionListKey.olkLevelCondition, 20, "Pattern", LevelConditionType.Pattern, 1),
                new OptionItem(OptionListKey.olkLevelCondition, 30, "Edge AND Pattern", LevelConditionType.EdgeAndPattern, 1),
                new OptionItem(OptionListKey.olkLevelCondition, 40, "Edge OR Pattern", LevelConditionType.EdgeOrPattern, 1),
                new OptionItem(OptionListKey.olkLevelCondition, 50, "Analog Level A", LevelConditionType.AnalogA_TRIG, AnalogChannelsMaxCount),
                new OptionItem(OptionListKey.olkLevelCondition, 60, "Analog Level B", LevelConditionType.AnalogB_TRIG, AnalogChannelsMaxCount)
            };

        /// <summary>
        /// This order must stay aligned with analogRange, because the selected index also picks the
        /// range there: index 1, the default, gives 2.5 V and 2.5E3.
        /// </summary>
        private static readonly OptionItem[] ChannelGain =
            {
                new OptionItem(OptionListKey.olkChannelGain, 10, new Tuple<String, String>("5.0", "V"), ChannelGainType.CH_GAIN_5V),
                new OptionItem(OptionListKey.olkChannelGain, 20, new Tuple<String, String>("2.5", "V"), ChannelGainType.CH_GAIN_2_5V),
                new OptionItem(OptionListKey.olkChannelGain, 30, new Tuple<String, String>("1.0", "V"), ChannelGainType.CH_GAIN_1V)
            };

        /// <summary>
        /// Ordered largest first, from 16 384 down to 512.
        /// </summary>
        private static readonly OptionItem[] BufferSizes =
            {
                new OptionItem(OptionListKey.olkBufferSize, 10, new Tuple<String, String>("16 384", ""), 16384),
                new OptionItem(OptionListKey.olkBufferSize, 20, new Tuple<String, String>("8 192", ""), 8192),
                new OptionItem(OptionListKey.olkBufferSize, 30, new Tuple<String, String>("4 096", ""), 4096),
                new OptionItem(OptionListKey.olkBufferSize, 40, new Tuple<String, String>("2 048", ""), 2048),
                new OptionItem(OptionListKey.olkBufferSize, 50, new Tuple<String, String>("1 024", ""), 1024),
                new OptionItem(OptionListKey.olkBufferSize, 60, new Tuple<String, String>("512", ""), 512)
            };

        /// <summary>
        /// Used as the status text for every transport failure in this class.
        /// </summary>
        private static readonly String Message_CyUSBError = Strings.HardwareMessageOperation_CyUSBError;
        private static readonly String Message_usbFX2Error = Strings.HardwareMessageOperation_usbFX2Error;
        private static readonly String Message_FPGAnoFileError = Strings.HardwareMessageOperation_FPGAnoFileError;
        private static readonly String Message_FPGAInitError = Strings.HardwareMessageOperation_FPGAInitError;

        private static readonly String[] SensorIndexes = { "SensorA", "SensorB", "SensorC", "SensorD" };

        /// <summary>
        /// Action numbers accepted by RunAction: 0 selects LcdFirmwareWrite, 1 selects
        /// SlFirmwareWrite and 2 selects FlashSpiErase.
        /// </summary>
        public static Byte HardwareActionLcdFimrwareWrite = 0;

        public static Byte HardwareActionSlFimrwareWrite = 1;

        public static Byte HardwareActionFlashSpiChipErase = 2;

        /// <summary>
        /// Sent as one block by SetCaptureParameters. The five index properties read and write its
        /// bytes in place, so setting one of them changes the next block sent. Byte 0 starts at 3,
        /// the same as the SamplingClock default.
        /// </summary>
        private Byte[] DeviceMessage = { 3, 0x00, 0x00, 0x00, 0x00 };

        private Int32 headPointsCount;

        private PlaceType massPlace;

        private RotorType type;

        private Double mass;

        private RotorClass balancingClass;

        private Double dA;

        public Double dB;

        private Double a;

        public Double b;

        public Double l;

        internal Double s;

        private Double rotorSpeed;

        private RotorDisbalance rotorDisbalance;

        private Double massTest;

        private Int32 averages;

        /// <summary>
        /// Read by StopCapture to decide between saving the session and marking it dirty.
        /// </summary>
        private Boolean autoSaveSession;

        private Boolean rotorMassCenter;

        /// <summary>
        /// Each array is 2 * BufferSize bytes and is reallocated by every DecodeOptions.
        /// ReadBalanceData fills it from RAM bank 0 or 1, and ConvertBuffer decodes it as
        /// big-endian 16-bit samples.
        /// </summary>
        private Byte[] ramData0;
        private Byte[] ramData1;

        /// <summary>
        /// Indexed by device status 0 to 5; StopCaptureInternal only leaves with status 0 or 5, and
        /// both map to the ready text.
        /// </summary>
        private readonly String[] Lcdstatus =
            {
                Strings.LcdReadyToUseTxt, Strings.LcdStartingMeasurementTxt, 
                Strings.LcdWaitingForTriggerTxt, Strings.LcdCollectingDataTxt, 
                Strings.LcdCalculatingResultsTxt, Strings.LcdReadyToUseTxt
            };

        /// <summary>
        /// Indexed by status in the same way; a status byte above 5 throws IndexOutOfRangeException
        /// wherever this array is read.
        /// </summary>
        private readonly String[] UiStatus =
            {
                Strings.HardwareStatus_StopMeasurements, Strings.HardwareStatus_StartingMeasurements, 
                Strings.HardwareStatus_WaitingTrigger, Strings.HardwareStatus_CollectingData, 
                Strings.HardwareStatus_CalculatingResults, Strings.HardwareStatus_StopMeasurements
            };

        /// <summary>
        /// The base receives a fresh DecodedOptions, which DecodedHardwareOptions later casts back.
        /// </summary>
        internal Hardware(DeviceInfo dinf)
            : base(dinf, new DecodedOptions())
        {
            this.sensorBase = ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<SensorDB>();
        }

        /// <summary>
        /// samplingRateIndex through SpeedToleranceIndex are views onto DeviceMessage bytes 0 to 4
        /// and keep no storage of their own.
        /// </summary>
        private Byte samplingRateIndex
        {
            get { return this.DeviceMessage[0]; }
            set { this.DeviceMessage[0] = value; }
        }

        private Byte bufferSizeIndex
        {
            get { return this.DeviceMessage[1]; }
            set { this.DeviceMessage[1] = value; }
        }

        private Byte Gain0Index
        {
            get { return this.DeviceMessage[2]; }
            set { this.DeviceMessage[2] = value; }
        }

        private Byte Gain1Index
        {
            get { return this.DeviceMessage[3]; }
            set { this.DeviceMessage[3] = value; }
        }

        private Byte SpeedToleranceIndex
        {
            get { return this.DeviceMessage[4]; }
            set { this.DeviceMessage[4] = value; }
        }

        /// <summary>
        /// Null if the base's options object isn't a DecodedOptions; the constructor passes one in.
        /// </summary>
        private DecodedOptions DecodedHardwareOptions
        {
            get
            {
                return baseDecodedHardwareOptions as DecodedOptions;
            }
        }
        /// <summary>
        /// ExternalBuffer only grows: DecodeOptions replaces it when it is null or shorter than
        /// BufferSize. The logger fills indexes 0 to n-1 and n to 2n-1, where n = BufferSize
        /// &gt;&gt; 1, so it stays below BufferSize.
        /// </summary>
        internal class RAM
        {
            internal Int32[] ExternalBuffer;
        }

        /// <summary>
        /// A copy of the logger options, refreshed by SetLoggerOptions only when one of them
        /// differs.
        /// </summary>
        internal class Logger
        {
            internal Boolean LogStopOnError;
            internal Boolean LogFFTDisable;
            internal Int32 LogMaxTime;
            internal Int32 LogMaxFileLen;
            internal Int32 LogRefreshGap;
            internal String LogFileName;
        }
        /// <summary>
        /// State decoded from the options; DecodeOptions sets IsDemo to whether usbFX2 is null.
        /// </summary>
        internal class DecodedOptions
        {
            internal Int32 Mode;
            internal Int32 DeviceMode;
            internal Boolean IsLogger;
            internal Boolean IsBeeper;
            internal Boolean IsDemo;
            internal readonly RAM ram = new RAM();
            internal readonly Logger lg = new Logger();
            /// <summary>
            /// One window per analog channel, filled by PrepareFftWindow.
            /// </summary>
            internal Int32[] FftWindow = new Int32[2];
        }

        /// <summary>
        /// Drops the session's runs from History: all of them, or with RefineOnly the trim runs
        /// after the initial and trial runs (slots 0 to planesCount). The measurement number
        /// then points at the last slot kept, so the next run grows History again.
        /// </summary>
        public void VibroSessionClear(Boolean RefineOnly)
        {
            // Example: with planesCount 2 and RefineOnly true, keep is 3, so a History of 5 runs
            // loses slots 3 and 4 and MeasurementNumber becomes 2.
            var keep = RefineOnly ? this.planesCount + 1 : 0;
            if (this.History.Count > keep)
                this.History.RemoveRange(keep, this.History.Count - keep);
            // An empty History gets a null slot, so MeasurementCaptureInternal can assign
            // History[MeasurementNumber] with MeasurementNumber 0.
            if (this.History.Count == 0)
                this.History.Add(null);
            this.MeasurementNumber = this.History.Count - 1;
        }

        /// <summary>
        /// Dispatches on ActionNumber; any other number returns false without touching the device.
        /// </summary>
        public bool RunAction(string FileName, Action<string> progress, byte ActionNumber)
        {
            if (ActionNumber == Hardware.HardwareActionLcdFimrwareWrite)
            {
                return this.LcdFirmwareWrite(FileName);
            }

            if (ActionNumber == Hardware.HardwareActionSlFimrwareWrite)
            {
                return this.SlFirmwareWrite(FileName);
            }

            if (ActionNumber == Hardware.HardwareActionFlashSpiChipErase)
            {
                return this.FlashSpiErase(FileName);
            }

            return false;
        }

        /// <summary>
        /// Requests cancellation at most once per capture: only while the worker is busy and not
        /// already cancelling. The context falls back to hc when none is in use. The event and the
        /// session handling run outside oplocker. Returns true only for the call that issued the
        /// cancel.
        /// </summary>
        public override Boolean StopCapture(HardwareContext hc)
        {
            HardwareContext localHW = null;
            var isCaptureJustStopped = false;
            lock (this.oplocker)
            {
                if (this.captureWorker.IsBusy && (!this.captureWorker.CancellationPending))
                {
                    localHW = HardwareContextInUse ?? hc;
                    this.captureWorker.CancelAsync();
                    this.Beeper.Stop();
                    isCaptureJustStopped = true;
                }
            }

            if (localHW != null)
            {
                // Published as soon as cancellation is requested, while the worker may still be
                // running.
                localHW.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Publish(this._iscapturerunning);

                // Сохранять ли автоматически сессию по окончании измерения
                if (localHW.Session != null)
                {
                    // With auto-save the whole History is passed to Save, which drops null slots
                    // itself, and IsDirty is cleared; otherwise the session is only marked dirty.
                    if (this.autoSaveSession)
                    {
                        localHW.Session.Save(this.History);
                        localHW.Session.IsDirty = false;
                    }
                    else
                        localHW.Session.IsDirty = true;
                }
            }

            return isCaptureJustStopped;
        }

        /// <summary>
        /// Answers fixed capability queries; keys not listed return null.
        /// </summary>
        public override object GetOption(OptionKey ok, object arg)
        {
            switch (ok)
            {
                case OptionKey.okMaxBufferSize:
                    // Every speed setting, unknown ones included, gets 16 384 samples.
                    switch (Convert.ToByte(arg))
                    {
                        case (Byte)DeviceSpeedSettings.Hi:
                            return 1024 * 16;

                        case (Byte)DeviceSpeedSettings.Mid:
                            return 1024 * 16;

                        case (Byte)DeviceSpeedSettings.Low:
                            return 1024 * 16;

                        default:
                            return 1024 * 16;
                    }

                case OptionKey.okOptionsText:
                    // Hi maps to the Standart text, Mid to Advanced and anything else to Basic;
                    // GetOptionListWorkMode compares its argument against these same strings.
                    switch (Convert.ToByte(arg))
                    {
                        case (Byte)DeviceSpeedSettings.Hi:
                            return Strings.OptionsTextStandart;

                        case (Byte)DeviceSpeedSettings.Mid:
                            return Strings.OptionsTextAdvanced;

                        default:
                            return Strings.OptionsTextBasic;
                    }

                case OptionKey.okAnalogChannelsMaxCount:
                    return AnalogChannelsMaxCount;

                case OptionKey.okDigitalChannelsMaxCount:
                    return DigitalChannelsMaxCount;

                case OptionKey.okPGChannelsMaxCount:
                    return PGChannelsMaxCount;

                case OptionKey.okTestsOnlyOptionsDisplayable:
                    return false;

                case OptionKey.okAUXDividerBaseFactor:
                    return 4;

                case OptionKey.okAUXDividerValueMaximum:
                    return 0;

                case OptionKey.okAUXDividerResolutionFactor:
                    return AUXDividerResolutionFactor;

                case OptionKey.okHardwareType:
                    return HardwareType;

                case OptionKey.okFPGAPresent:
                    return FPGAPresentInHardware;

                // The key-phasor cursor: a capture starts at the sync pulse, the phase reference of
                // the balance vectors (sample 0).
                case OptionKey.okTriggerOffset:
                    return 0;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each known key builds its cached list on first use, even when forceclone is set;
        /// forceclone then returns a new OptionList built with true instead of the cache. Unknown
        /// keys, olkChannelWindow among them, return null.
        /// </summary>
        public override OptionList GetOptionList(OptionListKey olk, object arg, Boolean forceclone)
        {
            switch (olk)
            {
                case OptionListKey.olkSamplingRates:
                    if (this.mSamplingRates == null) this.mSamplingRates = new OptionList(SamplingRates);
                    if (!forceclone) return this.mSamplingRates;
                    return new OptionList(SamplingRates, true);

                case OptionListKey.olkCaptureMode:
                    if (this.mCaptureMode == null) this.mCaptureMode = new OptionList(CaptureMode);
                    if (!forceclone) return this.mCaptureMode;
                    return new OptionList(CaptureMode, true);

                case OptionListKey.olkFftBufLengths:
                    if (this.mFftBufLengths == null) this.mFftBufLengths = new OptionList(FftBufLengths);
                    if (!forceclone) return this.mFftBufLengths;
                    return new OptionList(FftBufLengths, true);

                case OptionListKey.olkChannelDisplaySet:
                    if (this.mChannelDisplaySets == null) this.mChannelDisplaySets = new OptionList(ChannelDisplaySets);
                    if (!forceclone) return this.mChannelDisplaySets;
                    return new OptionList(ChannelDisplaySets, true);

                case OptionListKey.olkFftChannelDisplaySet:
                    if (this.mFftChannelDisplaySets == null) this.mFftChannelDisplaySets = new OptionList(FftChannelDisplaySets);
                    if (!forceclone) return this.mFftChannelDisplaySets;
                    return new OptionList(FftChannelDisplaySets, true);

                case OptionListKey.olkDeviceMode:
                    if (this.mDeviceMode == null) this.mDeviceMode = new OptionList(DeviceMode);
                    if (!forceclone) return this.mDeviceMode;
                    return new OptionList(DeviceMode, true);

                case OptionListKey.olkLevelCondition:
                    if (this.mLevelCondition == null) this.mLevelCondition = new OptionList(LevelCondition);
                    if (!forceclone) return this.mLevelCondition;
                    return new OptionList(LevelCondition, true);

                case OptionListKey.olkChannelGain:
                    if (this.mChannelGain == null) this.mChannelGain = new OptionList(ChannelGain);
                    if (!forceclone) return this.mChannelGain;
                    return new OptionList(ChannelGain, true);

                case OptionListKey.olkBufferSize:
                    if (this.mBufferSizes == null) this.mBufferSizes = new OptionList(BufferSizes);
                    if (!forceclone) return this.mBufferSizes;
                    return new OptionList(BufferSizes, true);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a fresh bag of defaults on each call. DecodeOptions unboxes many of these values
        /// with direct casts, so the boxed types set here must stay as they are: double for
        /// RotorMass and the dimensions, bool for the flags. A different type makes decoding throw
        /// InvalidCastException.
        /// </summary>
        public override OptionBag GetDefaultOptions()
        {
            var opts = new OptionBag();
            opts.SetOption("GeneralMode", GeneralModeType.GENERALMODE_AUTO);
            opts.SetOption("VibroMeasurementNumber", 0);
            opts.SetOption("BufferSizeIndex", 0);
            // BufferSize defaults to the device maximum, which SetRamSize also uses as its clamp.
            opts.SetOption("BufferSize", this.usedDeviceInfo.MaxBufferSize);
            opts.SetOption("FftBufferSize", 0);
            opts.SetOption("DeviceMode", 0);
            opts.SetOption("BeepOnTrigger", false);
            opts.SetOption("PostTriggerPercent", 50);
            // Index 3 in SamplingRates is the 20 kHz entry, the same as the initial 3 in
            // DeviceMessage byte 0.
            opts.SetOption("SamplingClock", 3);
            opts.SetOption("GOFValue", 0);
            opts.SetOption("PinAux", 0);
            opts.SetOption("DigitalOutputTreshold", 0);
            opts.SetOption("DigitalInputTreshold", 2);
            opts.SetOption("InterlevelCondition", 0);
            opts.SetOption("InterlevelDelayValue", 0d);
            opts.SetOption("TriggerDelayValue", 0d);
            opts.SetOption("PGResolution", 0);
            opts.SetOption("PGSequenceLength", 0);
            opts.SetOption("PGAutoLength", false);
            opts.SetOption("PGPattern", null);
            opts.SetOption("PlaceType", PlaceType.Light);
            opts.SetOption("VectorSplitCount", 1);
            opts.SetOption("AutoLoadLastSession", false);
            opts.SetOption("AutoSaveSession", false);
            opts.SetOption("SessionSaveDirectory", ViewModelCoordinatorBase.CommonDataSubpath);
            opts.SetOption("CaptureStartedOnTabNumber", 0);

            opts.SetOption("GeneratorEdge", 0);
            opts.SetOption("GIFValue", 0);
            
            var maxsize = 0;
            for (var lvl = 0; lvl < LevelsMaxCount; lvl++)
            {
                opts.SetOption("LevelEdgesToSkip", lvl, 0);
                opts.SetOption("LevelPatternWidth", lvl, 0);
                opts.SetOption("LevelCondition", lvl, 0);
                for (var ch = 0; ch < DigitalChannelsMaxCount; ch++)
                {
                    opts.SetOption(OptionBag.OptionNameNumbered("LevelChannelEdge", DigitalChannelsMaxCount), lvl, ch, 0);
                    opts.SetOption(OptionBag.OptionNameNumbered("LevelChannelPattern", DigitalChannelsMaxCount), lvl, ch, 0);
                    if (ch >= maxsize) continue;
                    opts.SetOption(OptionBag.OptionNameNumbered("LevelChannelEdge", maxsize), lvl, ch, 0);
                    opts.SetOption(OptionBag.OptionNameNumbered("LevelChannelPattern", maxsize), lvl, ch, 0);
                }
            }

            for (var ch = 0; ch < AnalogChannelsMaxCount; ch++)
            {
                // Gain index 1 selects 2.5 V in ChannelGain and 2.5E3 in analogRange.
                opts.SetOption("AnalogChannelGain", ch, 1);
                opts.SetOption("AnalogChannelProbe", ch, 1);
                opts.SetOption("AnalogChannelEdge", ch, 0);
                opts.SetOption("AnalogChannelCoupling", ch, 0);
                opts.SetOption("AnalogFftWindow", ch, 0);
                opts.SetOption("NoiseRejection", ch, 0);
                opts.SetOption("AnalogTriggerLevel", ch, 0);
            }

            opts.SetOption("IsLogger", false);
            opts.SetOption("LogStopOnError", false);
            opts.SetOption("LogFFTDisable", false);
            opts.SetOption("LogMaxTime", 0);
            opts.SetOption("LogMaxFileLen", 0);
            opts.SetOption("LogRefreshGap", 0);
            opts.SetOption("LogFileName", "");

            opts.SetOption("MassTest", 0.0);
            opts.SetOption("HeadPoints", 0);
            opts.SetOption("TestShift", 0);
            opts.SetOption("SensorA", 0);
            opts.SetOption("SensorB", 0);
            opts.SetOption("SensorC", 0);
            opts.SetOption("SensorD", 0);
            opts.SetOption("RotorClass", RotorClass.G1);
            opts.SetOption("RotorType", RotorType.Rotor1P);
            // Stored as a boxed int; DecodeOptions unboxes it straight to the RotorDisbalance
            // enum.
            opts.SetOption("RotorDisbalance", 0);
            opts.SetOption("SpeedTolerance", 0);
            opts.SetOption("AveragesCount", 1);
            opts.SetOption("MassCompensation", 0.0);
            opts.SetOption("RotorDimA", 1.0);
            opts.SetOption("RotorDimB", 1.0);
            opts.SetOption("RotorDimL", 1.0);
            opts.SetOption("RotorDimS", 1.0);
            opts.SetOption("RotorMassCenter", true);
            opts.SetOption("RotorSpeed", 1.0);
            opts.SetOption("RotordA", 1.0);
            opts.SetOption("RotordB", 1.0);
            opts.SetOption("RotorMass", 1.0);
            opts.SetOption("DisbalanceA", 0.0);
            opts.SetOption("DisbalanceB", 0.0);

            opts.LatchHardwareKeys();

            return opts;
        }

        /// <summary>
        /// Chooses a work mode from the key and its argument; keys not handled give 0.
        /// </summary>
        public override Int32 GetOptionListWorkMode(OptionListKey olk, object arg)
        {
            switch (olk)
            {
                case OptionListKey.olkSamplingRates:
                    return 0;
                case OptionListKey.olkDeviceMode:
                    // arg must be a Tuple<String>; anything else leaves tu null, and the next line
                    // throws.
                    var tu = arg as Tuple<String>;
                    var title = tu.Item1;

                    if (title == Strings.OptionsTextBasic)
                        return 1;
                    
                    if (title == Strings.OptionsTextStandart)
                        return 3;

                    return 0;
                                    
                case OptionListKey.olkFftBufLengths:
                    // соответствуют тектовому представлению
                    var val = (Int32) arg;
                    if (val >= 16384)
                        return 0;
                    if (val >= 8192)
                        return 1;
                    if (val >= 4096)
                        return 2;
                    if (val >= 2048)
                        return 4;
                    if (val >= 1024)
                        return 8;

                    return 16;
                
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Snapshots the decoded fields into a Measure, then fills its two analog buffers from
        /// ramData0 and ramData1 using the current BufferSize and gains; a demo capture yields
        /// zero-filled buffers.
        /// </summary>
        private Measure MeasureInit(OptionBag opts)
        {
            var measure = GetMeasure();
            this.ConvertBuffer(opts, null, this.BufferSize, this.Gain[0], this.Gain[1], this.DecodedHardwareOptions.IsDemo, 0, false, measure);

            return measure;
        }

        /// <summary>
        /// Copies the current decoded balancing parameters into a BalanceExtraData, and the Measure
        /// ties that data to this hardware.
        /// </summary>
        public override Measure GetMeasure()
        {
            var extra = new BalanceExtraData
                            {
                                MeasurementNumber = this.MeasurementNumber,
                                SyncAddress = this.syncAddress,
                                SyncCount = this.syncCount,
                                PlanesCount = this.planesCount,
                                HeadPointCount = this.headPointsCount,
                                HeadTestShift = this.headTestShift,
                                VectorSplitCount = this.vectorSplitCount,
                                PlaneSensor = (Int32[])this.planeSensor.Clone(),
                                MassPlace = this.massPlace,
                                MassTest = this.massTest,
                                Type = this.type,
                                BalancingClass = this.balancingClass,
                                Mass = this.mass,
                                dA = this.dA,
                                dB = this.dB,
                                a = this.a,
                                b = this.b,
                                l = this.l,
                                s = this.s,
                                RotorSpeed = this.rotorSpeed,
                                RotorDisbalance = this.rotorDisbalance,
                                Averages = this.averages,
                                MassCenter = this.rotorMassCenter
                            };
            return new Measure(this, extra);
        }

        /// <summary>
        /// In hardware mode, reads ramSize big-endian 16-bit samples per channel from ramData0 and
        /// ramData1 and scales them by the gain; in demo mode both channels stay zero. ramSize must
        /// not exceed half the length of those arrays, which DecodeOptions sizes to 2 * BufferSize.
        /// </summary>
        public override void ConvertBuffer(OptionBag opts, Int32[] rawData, Int32 ramSize, Double gain0, Double gain1, Boolean isDemo,
                                  Int32 devMode, Boolean logview, Measure measure)
        {
            short raw;
            var channel0 = new Double[ramSize];
            var channel1 = new Double[ramSize];
            bool hwdata = !isDemo;

            if (hwdata)
                for (var i = 0; i < ramSize; i++)
                {
                    // The high byte comes first, and the short cast makes values from 0x8000 up
                    // negative: bytes 0xFF, 0x38 give -200, which at gain 5000/32767 is about
                    // -30.5.
                    raw = (short)((ramData0[i * 2] << 8) | ramData0[(i * 2) + 1]);
                    // Either end of the 16-bit range sets the channel's overrange flag; nothing
                    // here clears a flag once it is set.
                    if (raw == Int16.MaxValue || raw == Int16.MinValue)
                        measure.AnalogOverRange[0] = true;
                    channel0[i] = raw * gain0;
                    raw = (short)((ramData1[i * 2] << 8) | ramData1[(i * 2) + 1]);
                    if (raw == Int16.MaxValue || raw == Int16.MinValue)
                        measure.AnalogOverRange[1] = true;
                    channel1[i] = raw * gain1;
                }

            measure.AnalogBuffer[0] = channel0;
            measure.AnalogBuffer[1] = channel1;
        }

        /// <summary>
        /// TestInfo carries the test name in and the accumulated result text out; an unknown name
        /// yields the wrong-procedure message and false.
        /// </summary>
        public override Boolean RunTest(Action<String> progress, ref String TestInfo, params Object[] TestParameters)
        {
            TestResults = "";
            Boolean retr = false;

            switch (TestInfo)
            {
                case "InterfaceCpldTest":
                    retr = this.InterfaceCpldTest(progress, TestParameters);
                    break;
                case "ExternalRamBankTest":
                    retr = this.ExternalRamTest(progress, TestParameters);
                    break;
                case "InterfaceI2cTest":
                    retr = this.InterfaceI2cTest(progress, TestParameters);
                    break;
                case "StatusLinesTest":
                    retr = this.StatusLinesTest(progress, TestParameters);
                    break;
                case "FirmwareCheck":
                    retr = this.C80F122FirmwareCheck(progress, TestParameters);
                    break;
                default:
                    TestResults = String.Format(Strings.ServiceTestWrongProcedure, TestInfo);
                    break;
            }
            TestInfo = TestResults;
            return retr;
        }

        /// <summary>
        /// With usbFX2 present, the whole capture runs under a lock on usbFX2 and takes the logger
        /// or the normal path according to the in-use context's IsLogger option; Result is 0 only
        /// when that path returns true. Without usbFX2, a timed simulation runs that only reports
        /// status and progress.
        /// </summary>
        protected override void CaptureWorker_DoWork(object sender, DoWorkEventArgs dwea)
        {
            if (this.usbFX2 != null)
                lock (this.usbFX2)
                {
                    Boolean isLogger = (Boolean)this.HardwareContextInUse.HardwareOptions.GetOption("IsLogger");

                    if (isLogger)
                    {
                        if (this.MeasurementLoggedCaptureInternal(dwea))
                        {
                            dwea.Result = 0;
                        }
                        lock (this.currentLoggerState)
                        {
                            // Logging is marked inactive under the state lock however the logger
                            // path ended, unless it threw.
                            this.currentLoggerState.LoggingActive = false;
                        }
                    }
                    else
                    {
                        if (this.MeasurementCaptureInternal(dwea))
                        {
                            dwea.Result = 0;
                        }
                    }
                }
            else
            {
                while (!dwea.Cancel)
                {
                    // Each pass decodes a clone of the current options, so option edits made
                    // between passes take effect on the next pass.
                    OptionBag obag = this.HardwareContextInUse.HardwareOptions.CloneMe();
                    this.DecodeOptions(obag);

                    var wrkr = sender as BackgroundWorker;
                    SetStatusText(Strings.HardwareStatus_WaitingTriggerL1);
                    Thread.Sleep(60);
                    // Only REPEAT waits here, polling every 20 ms until a force-trigger request or
                    // a cancellation; AUTO and SINGLE go straight to the read phase.
                    if (this.DecodedHardwareOptions.Mode == (Int32)GeneralModeType.GENERALMODE_REPEAT)
                        while (true)
                        {
                            if (wrkr.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            if (this.IsForceTriggerRequested)
                            {
                                this.IsForceTriggerRequested = false;
                                break;
                            }
                            Thread.Sleep(20);
                        }
                    if (!dwea.Cancel)
                    {
                        SetStatusText(Strings.HardwareStatus_ReadingData);
                        Thread.Sleep(20);
                        for (var i = 1; i < DemoSteps; i++)
                        {
                            if (wrkr.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            Thread.Sleep(DemoTime/DemoSteps);
                            if (wrkr.CancellationPending)
                            {
                                dwea.Cancel = true;
                                break;
                            }
                            wrkr.ReportProgress((int)(100.0 * i / DemoSteps));
                            // A force trigger requested during the read phase is consumed here, so
                            // it doesn't end the next REPEAT wait early.
                            if (this.IsForceTriggerRequested)
                                this.IsForceTriggerRequested = false;
                        }
                    }
                    if (!dwea.Cancel)
                    {
                        // SINGLE ends after one pass with Result 0; the other modes loop until
                        // cancelled.
                        if (this.DecodedHardwareOptions.Mode == (Int32)GeneralModeType.GENERALMODE_SINGLE)
                        {
                            dwea.Result = 0;
                            break;
                        }
                        if (this.HardwareContextInUse.HardwareOptions.IsDirty())
                        {
                            obag = this.HardwareContextInUse.HardwareOptions.CloneMe();
                            this.DecodeOptions(obag);
                        }
                    }
                }

                if (!dwea.Cancel)
                    dwea.Result = 0;

                SetStatusText(Strings.HardwareStatus_StopMeasurements);
                Thread.Sleep(40);
            }

            // Cleared at the end of both paths unless an exception escapes.
            this.IsCaptureRunningThread = false;
        }
        private void SetStatusText(String txt)
        {
            HardwareContext localHC;
            lock (this.oplocker)
            {
                localHC = this.HardwareContextInUse;
            }

            // Outside a capture (the service tests and actions) no context is in use.
            if (localHC != null)
                localHC.LocalEventAggregator.GetEvent<DeviceStatusTextChangedEvent>().Publish(txt);
        }

        /// <summary>
        /// Prefixes the text with asterisks and always returns false, which lets callers write
        /// return SetErrorMessage(...) or x || SetErrorMessage(...).
        /// </summary>
        private Boolean SetErrorMessage(String txt)
        {
            this.SetStatusText(String.Format(" ***** {0} ", txt));
            return false;
        }

        /// <summary>
        /// Order matters here. SetRamSize must run before the ExternalBuffer and ramData
        /// allocations, SetDeviceMode before SetMeasureParameter, and the gain indexes must be set
        /// before the Gain values. The returned flag covers only the general mode, buffer size,
        /// device mode, FFT windows, logger options and measurement parameters; the other fields
        /// are assigned without any comparison.
        /// </summary>
        public override bool DecodeOptions(OptionBag bag)
        {
            Boolean re = false;

            re |= this.SetGeneralMode(bag);
            re |= this.SetRamSize(bag);

            if (this.DecodedHardwareOptions.ram.ExternalBuffer == null
                || this.DecodedHardwareOptions.ram.ExternalBuffer.Length < this.BufferSize)
                this.DecodedHardwareOptions.ram.ExternalBuffer = new Int32[this.BufferSize];

            re |= this.SetDeviceMode(bag);

            this.DecodedHardwareOptions.IsBeeper = (Boolean)bag.GetOption("BeepOnTrigger");

            // Each byte cast keeps only the low 8 bits of its index.
            this.bufferSizeIndex = (Byte)bag.IntOption("BufferSizeIndex");
            this.Gain0Index = (Byte)bag.IntOption("AnalogChannelGain", 0);
            this.Gain1Index = (Byte)bag.IntOption("AnalogChannelGain", 1);
            this.samplingRateIndex = (Byte)bag.IntOption("SamplingClock");
            this.SpeedToleranceIndex = (Byte)bag.IntOption("SpeedTolerance");
            bag.IntOption("CaptureStartedOnTabNumber");

            this.headTestShift = bag.IntOption("TestShift") == 0 ? 45 : 90;
            this.headPointsCount = bag.IntOption("HeadPoints");
            this.vectorSplitCount = bag.IntOption("VectorSplitCount");
      
            this.type = (RotorType)bag.GetOption("RotorType");
            this.mass = (Double)bag.GetOption("RotorMass");

            this.balancingClass = (RotorClass)bag.GetOption("RotorClass");
            this.dA = (Double) bag.GetOption("RotordA");
            this.dB = (Double) bag.GetOption("RotordB");

            this.a = (Double) bag.GetOption("RotorDimA");
            this.b = (Double) bag.GetOption("RotorDimB");
            this.l = (Double) bag.GetOption("RotorDimL");
            this.s = (Double) bag.GetOption("RotorDimS");
            this.rotorSpeed = (Double) bag.GetOption("RotorSpeed");

            this.rotorDisbalance = (RotorDisbalance) bag.GetOption("RotorDisbalance");
            this.massTest = (Double) bag.GetOption("MassTest");
            this.averages = bag.IntOption("AveragesCount");
            this.autoSaveSession = (Boolean) bag.GetOption("AutoSaveSession");
            this.rotorMassCenter = (Boolean) bag.GetOption("RotorMassCenter");

            // Fresh arrays are made on every decode, so bytes from an earlier capture never carry
            // over.
            this.ramData0 = new Byte[2 * this.BufferSize];
            this.ramData1 = new Byte[2 * this.BufferSize];

            this.planeSensor[0] = bag.IntOption("SensorA");
            this.planeSensor[1] = bag.IntOption("SensorB");
            this.planeSensor[2] = bag.IntOption("SensorC");
            this.planeSensor[3] = bag.IntOption("SensorD");

            this.massPlace = (PlaceType) bag.GetOption("PlaceType");

            // Value per count: index 0 gives 5000/32767 ≈ 0.1526. SaturationHigh is 32768 counts
            // (≈ 5000.15) and SaturationLow is -32767 counts (-5000).
            this.Gain[0] = this.analogRange[this.Gain0Index]/32767.0;
            this.Gain[1] = this.analogRange[this.Gain1Index]/32767.0;
            this.SaturationHigh[0] = 32768*this.Gain[0];
            this.SaturationHigh[1] = 32768*this.Gain[1];
            this.SaturationLow[0] = -32767*this.Gain[0];
            this.SaturationLow[1] = -32767*this.Gain[1];

            Rate = (Tuple<Int32, Int32>)SamplingRates[this.SpeedToleranceIndex].PayLoad;

            re |= this.PrepareFftWindow(bag);
            re |= this.SetLoggerOptions(bag);
            re |= SetMeasureParameter(bag);

            // Decided last, from whether usbFX2 is null.
            this.DecodedHardwareOptions.IsDemo = (this.usbFX2 == null);

            return re;
        }

        /// <summary>
        /// Reports a change when the measurement number, head-point count or plane count differs,
        /// and stores all three; MeasurementNumber becomes the History slot that the next normal
        /// capture fills.
        /// </summary>
        private Boolean SetMeasureParameter(OptionBag bag)
        {
            var mn = bag.IntOption("VibroMeasurementNumber");
            var hp = bag.IntOption("HeadPoints");
            var pc = 1;

            switch ((DeviceModeType)this.DecodedHardwareOptions.DeviceMode)
            {
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
                    pc = 1;
                    break;
                case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
                    pc = 2;
                    break;
                default:
                    pc = 1;
                    break;
            }

            if (this.MeasurementNumber == mn && this.headPointsCount == hp && this.planesCount == pc) return false;

            this.MeasurementNumber = mn;
            this.headPointsCount = hp;
            this.planesCount = pc;

            return true;
        }

        /// <summary>
        /// The raw option is compared with the stored mode before it is normalised, and any value
        /// other than REPEAT or SINGLE is stored as AUTO.
        /// </summary>
        private Boolean SetGeneralMode(OptionBag bag)
        {
            Int32 generalModeIndex = bag.IntOption("GeneralMode");
            if (this.DecodedHardwareOptions.Mode == generalModeIndex) return false;

            if ((generalModeIndex != (int)GeneralModeType.GENERALMODE_REPEAT) && (generalModeIndex != (int)GeneralModeType.GENERALMODE_SINGLE))
                generalModeIndex = (int)GeneralModeType.GENERALMODE_AUTO;

            this.DecodedHardwareOptions.Mode = generalModeIndex;
            
            return true;
        }

        /// <summary>
        /// A size of 0 or less, or one above the device maximum, is replaced by the maximum: with a
        /// maximum of 16 384, a request of 0 or of 20 000 becomes 16 384.
        /// </summary>
        private Boolean SetRamSize(OptionBag bag)
        {
            var size = bag.IntOption("BufferSize");

            if (this.BufferSize == size) return false;
            var bsmax = this.usedDeviceInfo.MaxBufferSize;
            if (size <= 0 || size > bsmax) size = bsmax;

            this.BufferSize = size;
            return true;
        }

        private Boolean SetDeviceMode(OptionBag bag)
        {
            Int32 smi = bag.IntItemOption("DeviceMode", this, OptionListKey.olkDeviceMode, null);
            if (this.DecodedHardwareOptions.DeviceMode == smi) return false;

            this.DecodedHardwareOptions.DeviceMode = smi;
            return true;
        }

        /// <summary>
        /// True if either channel's window changed.
        /// </summary>
        private Boolean PrepareFftWindow(OptionBag bag)
        {
            Boolean re = false;
            for (Int32 i = 0; i < AnalogChannelsMaxCount; i++)
            {
                var ffw = bag.IntItemOption("AnalogFftWindow", i, this, OptionListKey.olkChannelWindow, null);
                if (this.DecodedHardwareOptions.FftWindow[i] == ffw)
                    continue;

                re = true;
                this.DecodedHardwareOptions.FftWindow[i] = ffw;
            }

            return re;
        }

        /// <summary>
        /// All seven values are copied together when any one of them differs; LogFileName is
        /// compared by string value.
        /// </summary>
        private Boolean SetLoggerOptions(OptionBag bag)
        {
            Boolean re = false;

            var lg_islog = (Boolean)bag.GetOption("IsLogger");
            var lg_stps = (Boolean)bag.GetOption("LogStopOnError");
            var lg_ldsb = (Boolean)bag.GetOption("LogFFTDisable");
            var lg_mxt = bag.IntOption("LogMaxTime");
            var lg_mxf = bag.IntOption("LogMaxFileLen");
            var lg_rgp = bag.IntOption("LogRefreshGap");
            var lg_fnm = bag.StringOption("LogFileName");

            if (this.DecodedHardwareOptions.IsLogger != lg_islog ||
                this.DecodedHardwareOptions.lg.LogStopOnError != lg_stps ||
                this.DecodedHardwareOptions.lg.LogFFTDisable != lg_ldsb ||
                this.DecodedHardwareOptions.lg.LogMaxTime != lg_mxt ||
                this.DecodedHardwareOptions.lg.LogMaxFileLen != lg_mxf ||
                this.DecodedHardwareOptions.lg.LogRefreshGap != lg_rgp ||
                this.DecodedHardwareOptions.lg.LogFileName != lg_fnm)
            {
                re = true;

                this.DecodedHardwareOptions.IsLogger = lg_islog;
                this.DecodedHardwareOptions.lg.LogStopOnError = lg_stps;
                this.DecodedHardwareOptions.lg.LogFFTDisable = lg_ldsb;
                this.DecodedHardwareOptions.lg.LogMaxTime = lg_mxt;
                this.DecodedHardwareOptions.lg.LogMaxFileLen = lg_mxf;
                this.DecodedHardwareOptions.lg.LogRefreshGap = lg_rgp;
                this.DecodedHardwareOptions.lg.LogFileName = lg_fnm;
            }

            return re;
        }

        private Boolean SetCaptureParameters()
        {
            if (this.MessageSend(Strings.LcdStartCaptureTxt) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            // The five-byte DeviceMessage (rate, buffer size, two gains and speed tolerance
            // indexes) goes out as plain write 258. The display text is sent first, and a failure
            // there stops the sequence before any parameters are sent.
            return this.MessageSend(HardwareCommand.CaptureParameters, HardwareCommand.Direction.Write, ref this.DeviceMessage)
                   || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Polls the status lines until bit 0x08 of the reply is clear, then returns that byte.
        /// There is no retry limit, so the loop runs as long as the device keeps that bit set.
        /// Example: 0x0A is polled again, while 0x05 returns status 5.
        /// </summary>
        private Boolean ReadStatus(ref Int32 Status)
        {
            var b = new Byte[1];

            do
            {
                if (this.MessageSend(HardwareCommand.StatusLines, HardwareCommand.Direction.Read, ref b) == false)
                    return this.SetErrorMessage(Message_CyUSBError);
            } while ((b[0] & 0x08) != 0);

            Status = b[0];
            return true;
        }

        /// <summary>
        /// Sends Run with no data.
        /// </summary>
        private Boolean StartCaptureInternal()
        {
            return this.MessageSend(HardwareCommand.Run)
                   || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Polls until the status is 0 or 5. Stop is sent in states 0, 2 and 5, with one extra
        /// status read before it in state 2; any other state is simply polled again. It then aborts
        /// and resets the endpoints and shows the ready text for the final status.
        /// </summary>
        private Boolean StopCaptureInternal()
        {
            var Status = 0;

            do
            {
                if (this.ReadStatus(ref Status) == false)
                    return this.SetErrorMessage(Message_CyUSBError);

                switch (Status)
                {
                    case 0: // waitTr ожидание синхроимпульса
                        if (this.MessageSend(HardwareCommand.Stop) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        break;

                    case 2: // waitPST ожидание конца сбора данных
                        if (this.ReadStatus(ref Status) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        if (this.MessageSend(HardwareCommand.Stop) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        break;

                    case 5: // read - чтение данных
                        if (this.MessageSend(HardwareCommand.Stop) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        break;
                }
            } while (Status != 0 && Status != 5);

            if (this.usbFX2.EndPointsAbort() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.usbFX2.EndPointsReset() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            return this.MessageSend(this.Lcdstatus[Status]) || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// The request flag is cleared before the write; the status is then polled and shown until
        /// it reaches 5, and like ReadStatus this wait has no limit.
        /// </summary>
        private Boolean ForceTriggerInternal()
        {
            int Status = 0;
            this.IsForceTriggerRequested = false;
            var TriggerMessage = new[] { (Byte)1 };

            if (this.MessageSend(HardwareCommand.ForceTrigger, HardwareCommand.Direction.Write, ref TriggerMessage) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            do
            {
                if (this.ReadStatus(ref Status) == false)
                    return this.SetErrorMessage(Message_CyUSBError);
                this.SetStatusText(this.UiStatus[Status]);
            } while (Status != 5);

            return true;
        }

        /// <summary>
        /// Normal capture loop on the frozen options: it sends the parameters and Run, then polls
        /// the status repeatedly. At status 5 it reads both banks, puts the Measure into
        /// History[MeasurementNumber], tells the coordinator and sends Run again. The loop ends
        /// only on cancellation, a transport failure or a failed restart.
        /// </summary>
        private Boolean MeasurementCaptureInternal(DoWorkEventArgs dwea)
        {
            var opts = this.FrozenOptions;
            var Status = 0;

            this.SetStatusText(Strings.HardwareStatus_StartingMeasurements);
            this.DecodeOptions(opts);

            if (this.SetCaptureParameters() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.StartCaptureInternal() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            do
            {
                if (this.ReadStatus(ref Status) == false)
                    return this.SetErrorMessage(Message_CyUSBError);
                // Status must be 0 to 5 here, because UiStatus has six entries.
                this.SetStatusText(this.UiStatus[Status]);
                // On cancellation dwea.Cancel is set first, then the device is stopped and its
                // final status is shown before returning.
                if (this.captureWorker.CancellationPending)
                {
                    dwea.Cancel = true;
                    if (this.StopCaptureInternal() == false)
                        return this.SetErrorMessage(Message_CyUSBError);
                    if (this.ReadStatus(ref Status) == false)
                        return this.SetErrorMessage(Message_CyUSBError);
                    this.SetStatusText(this.UiStatus[Status]);
                    return false;
                }
                else

                    if (Status == 2 && this.IsForceTriggerRequested)
                    {
                        if (this.ForceTriggerInternal() == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        if (this.ReadStatus(ref Status) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        this.SetStatusText(this.UiStatus[Status]);
                    }

                if (Status == 5)
                {
                    this.SetStatusText(Strings.HardwareStatus_ReadingData);
                    if (this.ReadBalanceData() == false)
                        return this.SetErrorMessage(Message_CyUSBError);

                    // MeasurementNumber must index an existing slot. VibroSessionClear keeps at
                    // least one slot, and a number at or beyond History.Count throws
                    // ArgumentOutOfRangeException.
                    this.History[this.MeasurementNumber] = this.MeasureInit(opts);
                    this.HardwareContextInUse.Coordinator.NewMeasureReady(this.History[this.MeasurementNumber]);

                    if (this.StartCaptureInternal() == false)
                        break;
                }
            } while (true);

            return this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Logger loop: it creates the log file with the saved options, then writes one record each
        /// time the status changes and its LoggerToggle bit matches the expected value, which then
        /// flips. Stop limits are checked before each record. Every stop path after the loop starts
        /// calls FinishLogfile to write the footer and close the file.
        /// </summary>
        private Boolean MeasurementLoggedCaptureInternal(DoWorkEventArgs dwea)
        {
            var opts = this.FrozenOptions;
            var Status = 0;

            Int64 DeviceMode = opts.IntItemOption("DeviceMode", this, OptionListKey.olkDeviceMode, null);
            // Forces measurement number 0 before decoding, so Measures published during logging
            // carry number 0.
            opts.SetOption("VibroMeasurementNumber", 0);

            this.SetStatusText(Strings.HardwareStatus_StartingMeasurements);
            this.DecodeOptions(opts);

            var lg_StopOnError = this.DecodedHardwareOptions.lg.LogStopOnError;
            var lg_MaxTime = this.DecodedHardwareOptions.lg.LogMaxTime;
            var lg_MaxFileLen = this.DecodedHardwareOptions.lg.LogMaxFileLen;
            var lg_RefreshGap = this.DecodedHardwareOptions.lg.LogRefreshGap;
            var lg_FileName = this.DecodedHardwareOptions.lg.LogFileName;

            // Footer gains are the range divided by 65535, about 0.0763 for index 0.
            var Gain0 = this.analogRange[this.Gain0Index] / 0xffff;
            var Gain1 = this.analogRange[this.Gain1Index] / 0xffff;

            var StartTime = DateTime.Now;
            var LastUpdated = StartTime;
            var CurrentTime = StartTime;
            Int64 BytesWriten = 0, BuffersWriten = 0, StopCondition = 0, ErrorPos = -1;
            var LastStatus = -1;
            const int InitMask = FpgaConst.Status.LoggerToggle;
            var InitializationMask = InitMask;
            var ErrorsFound = false;

            // File.Create truncates an existing log. The options block comes first, and InitPos,
            // the offset where the records start, goes into the footer.
            var lwr = File.Create(lg_FileName);
            opts.Save(lwr);
            var InitPos = lwr.Position;

            var bw = new BinaryWriter(lwr);
            // Half the capture buffer, stored at 4 bytes per sample: a BufferSize of 16 384 gives
            // 8 192 samples and a 32 768-byte sample block.
            var BufferSize = this.BufferSize >> 1;
            var LoggerArraySampleBuffer = new Byte[BufferSize * 4];

            var RefreshMeasurementView = false;
            lock (this.currentLoggerState)
            {
                this.currentLoggerState.BufferSize = BufferSize;
                this.currentLoggerState.LogFileName = lg_FileName;
                this.currentLoggerState.LogMaxFileLen = lg_MaxFileLen;
                this.currentLoggerState.LogMaxTime = lg_MaxTime;
                this.currentLoggerState.LogRefreshGap = lg_RefreshGap;
                this.currentLoggerState.LogStartedTime = StartTime;
                // SamplingClock resolves to the chosen SamplingRates payload, whose Item1 is the
                // rate in Hz; a zero rate falls back to GIFValue.
                var sr = (Tuple<Int32, Int32>)opts.GetItemOption("SamplingClock", this, OptionListKey.olkSamplingRates, null);
                this.currentLoggerState.SamplingRate = sr.Item1;
                if (this.currentLoggerState.SamplingRate == 0.0)
                    this.currentLoggerState.SamplingRate = opts.IntOption("GIFValue");
                this.currentLoggerState.LoggingActive = true;

                this.currentLoggerState.BuffersWriten = BuffersWriten;
                this.currentLoggerState.BytesWriten = BytesWriten;
                this.currentLoggerState.ErrorsFound = ErrorsFound;
                this.currentLoggerState.FirstWrongBuffer = ErrorPos;
                this.currentLoggerState.LogCurrentTime = CurrentTime;
                this.currentLoggerState.StopCondition = StopCondition;
            }
            if (this.SetCaptureParameters() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.StartCaptureInternal() == false)
                return this.SetErrorMessage(Message_CyUSBError);

            do
            {
                if (this.captureWorker.CancellationPending)
                {
                    this.StopCaptureInternal();
                    dwea.Cancel = true;

                    this.SetStatusText(Strings.HardwareStatus_StopMeasurements);
                    // Bit 0x8 marks a cancelled log. 0x10 marks a failed status read or stop, 0x1
                    // an error with stop-on-error, 0x2 the size limit and 0x4 the time limit.
                    StopCondition |= 0x8;
                    this.FinishLogfile(bw, InitPos, BuffersWriten, BytesWriten, BufferSize, StopCondition, DeviceMode, Gain0, Gain1);
                    return false;
                }

                if (this.ReadStatus(ref Status) == false)
                {
                    StopCondition |= 0x10;
                    this.FinishLogfile(bw, InitPos, BuffersWriten, BytesWriten, BufferSize, StopCondition, DeviceMode, Gain0, Gain1);
                    return this.SetErrorMessage(Message_CyUSBError);
                }

                if (LastStatus != Status)
                {
                    // The expected value starts with LoggerToggle set, so the first record needs a
                    // status with that bit set, the next one a status with it clear, and so on;
                    // each toggle of the bit yields one record.
                    if ((Status & FpgaConst.Status.LoggerToggle) == InitializationMask)
                    {
                        LastStatus = Status;
                        InitializationMask ^= FpgaConst.Status.LoggerToggle;
                        this.SetStatusText(Strings.HardwareStatus_ReadingData);

                        // Only the first error is recorded, and ErrorPos holds the number of
                        // records written before it.
                        if (!ErrorsFound && (Status & FpgaConst.Status.LoggerError) != 0)
                        {
                            ErrorsFound = true;
                            ErrorPos = BuffersWriten;
                            lock (this.currentLoggerState)
                            {
                                this.currentLoggerState.ErrorsFound = ErrorsFound;
                                this.currentLoggerState.FirstWrongBuffer = ErrorPos;
                            }
                        }

                        CurrentTime = DateTime.Now;
                        var csp = (CurrentTime - StartTime);
                        if (lg_StopOnError)
                            if (ErrorsFound)
                                StopCondition |= 0x1;

                        // The size limit is in MiB. With LogMaxFileLen 10 and 32 780-byte records,
                        // 320 records reach 10 485 760 bytes, so the 321st toggle stops without
                        // writing.
                        if (lg_MaxFileLen != 0)
                            if (((BytesWriten) / (1024 * 1024)) >= lg_MaxFileLen)
                                StopCondition |= 0x2;

                        if (lg_MaxTime != 0)
                            if (csp.TotalSeconds >= lg_MaxTime)
                                StopCondition |= 0x4;

                        if (StopCondition != 0)
                        {
                            if (this.StopCaptureInternal() == false)
                            {
                                StopCondition |= 0x10;
                                this.FinishLogfile(bw, InitPos, BuffersWriten, BytesWriten, BufferSize, StopCondition, DeviceMode, Gain0, Gain1);
                                return this.SetErrorMessage(Message_CyUSBError);
                            }
                            this.SetStatusText(Strings.HardwareStatus_StopMeasurements);
                            this.FinishLogfile(bw, InitPos, BuffersWriten, BytesWriten, BufferSize, StopCondition, DeviceMode, Gain0, Gain1);
                            return true;
                        }

                        // Save buffer to file
                        bw.Write(1);
                        bw.Write(Status);
                        bw.Write(BufferSize);
                        bw.Write(LoggerArraySampleBuffer);

                        // Each record counts three Int32 fields (the 1, the status and the sample
                        // count) plus 4 bytes per sample, which is 32 780 bytes for 8 192 samples.
                        BytesWriten += 12 + BufferSize * 4;
                        BuffersWriten++;
                        lock (this.currentLoggerState)
                        {
                            this.currentLoggerState.BuffersWriten = BuffersWriten;
                            this.currentLoggerState.BytesWriten = BytesWriten;
                            this.currentLoggerState.ErrorsFound = ErrorsFound;
                            this.currentLoggerState.FirstWrongBuffer = ErrorPos;
                            this.currentLoggerState.LogCurrentTime = CurrentTime;
                            this.currentLoggerState.StopCondition = StopCondition;
                        }
                        // Two-phase refresh. Once LogRefreshGap seconds have passed since the last
                        // update, the current buffer goes into the first half of ExternalBuffer
                        // and the flag is set. The next record fills the second half and publishes
                        // a Measure, which resets LastUpdated.
                        if (RefreshMeasurementView)
                        {
                            int i;
                            for (i = 0; i < BufferSize; i++)
                            {
                                Int32 sample;
                                // Samples are little-endian 32-bit values: bytes 0x10, 0x00, 0x00,
                                // 0x00 give 16.
                                sample = LoggerArraySampleBuffer[4 * i + 3] << 24;
                                sample |= LoggerArraySampleBuffer[4 * i + 2] << 16;
                                sample |= LoggerArraySampleBuffer[4 * i + 1] << 8;
                                sample |= LoggerArraySampleBuffer[4 * i];
                                this.DecodedHardwareOptions.ram.ExternalBuffer[BufferSize + i] = sample;
                            }

                            var msr = this.MeasureInit(opts);
                            this.HardwareContextInUse.Coordinator.NewMeasureReady(msr);

                            LastUpdated = CurrentTime;
                            RefreshMeasurementView = false;

                        }
                        else
                        {
                            csp = (CurrentTime - LastUpdated);

                            if (lg_RefreshGap != 0)
                                if (csp.TotalSeconds >= lg_RefreshGap)
                                {
                                    int i;
                                    for (i = 0; i < BufferSize; i++)
                                    {
                                        Int32 sample;
                                        sample = LoggerArraySampleBuffer[4 * i + 3] << 24;
                                        sample |= LoggerArraySampleBuffer[4 * i + 2] << 16;
                                        sample |= LoggerArraySampleBuffer[4 * i + 1] << 8;
                                        sample |= LoggerArraySampleBuffer[4 * i];
                                        this.DecodedHardwareOptions.ram.ExternalBuffer[i] = sample;
                                    }
                                    RefreshMeasurementView = true;
                                }
                        }
                    }
                }
                // A cancellation seen after a record also finishes the file with bit 0x8 and
                // returns false.
                if (this.captureWorker.CancellationPending) break;
            } while (true);
            this.StopCaptureInternal();
            dwea.Cancel = true;

            this.SetStatusText(Strings.HardwareStatus_StopMeasurements);
            StopCondition |= 0x8;
            this.FinishLogfile(bw, InitPos, BuffersWriten, BytesWriten, BufferSize, StopCondition, DeviceMode, Gain0, Gain1);
            return false;
        }

        /// <summary>
        /// Appends the footer: seven zero doubles, the two gains, the sampling rate and eight zero
        /// Int64 values. Then come the hardware type as Int64, the first wrong buffer (-1 if none)
        /// and the start offset, record count, byte count, samples per record, stop condition and
        /// device mode, followed by the version and magic values. Closing the writer closes the
        /// file before the stamp is written to it by name.
        /// </summary>
        private void FinishLogfile(BinaryWriter bw, long spos, long bufsw, long bytesw, long bufsize, long stopcnd, long dmd,
            double Gain0, double Gain1)
        {
            var _stopcnd1 = stopcnd;
            long unused = 0;
            double ds = 0;
            var SampleRate = currentLoggerState.SamplingRate;
            var FirstWrongBuffer = currentLoggerState.FirstWrongBuffer;
            // Bit 0x8000 goes only into the file, while the state keeps the condition as passed
            // in: a cancelled log with errors is 0x8008 on disk and 0x8 in the state.
            if (currentLoggerState.ErrorsFound) stopcnd |= 0x8000;

            for (var i = 0; i <= 6; i++)
                bw.Write(ds);

            bw.Write(Gain0);
            bw.Write(Gain1);
            bw.Write(SampleRate);
            for (var i = 0; i <= 7; i++)
                bw.Write(unused);

            bw.Write((Int64)HardwareType);
            bw.Write(FirstWrongBuffer);
            bw.Write(spos);
            bw.Write(bufsw);
            bw.Write(bytesw);
            bw.Write(bufsize);
            bw.Write(stopcnd);
            bw.Write(dmd);

            bw.Write(Constants.LogFileVersion);
            bw.Write(Constants.MagicLog3);
            bw.Write(Constants.MagicLog2);
            bw.Write(Constants.MagicLog1);

            bw.Close();

            var infoSb = Helpers.GenFileStamp(Strings.FileLogStampFormat, this, (DeviceModeType)dmd);

            Helpers.WriteOwnFileStamp(currentLoggerState.LogFileName, infoSb);
            lock (this.currentLoggerState)
            {
                this.currentLoggerState.BuffersWriten = bufsw;
                this.currentLoggerState.BytesWriten = bytesw;
                this.currentLoggerState.LogCurrentTime = DateTime.Now;
                this.currentLoggerState.StopCondition = _stopcnd1;
            }
        }

        /// <summary>
        /// Reads both RAM banks into ramData0 and ramData1, whose lengths set the transfer size.
        /// Then it reads the sync address and sync count as two-byte big-endian replies with no
        /// data written: 0x01, 0x2C gives 300.
        /// </summary>
        private Boolean ReadBalanceData()
        {
            if (this.MessageSend(HardwareCommand.RamBank0, HardwareCommand.Direction.Read, ref this.ramData0) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.RamBank1, HardwareCommand.Direction.Read, ref this.ramData1) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            var b1 = new Byte[0];
            var syncAddressArray = new Byte[2];
            var b2 = new Byte[0];
            var syncCountArray = new Byte[2];

            if (this.MessageSend(HardwareCommand.SyncAddress, ref b1, ref syncAddressArray) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            this.syncAddress = (syncAddressArray[0] << 8) | syncAddressArray[1];

            if (this.MessageSend(HardwareCommand.SyncCount, ref b2, ref syncCountArray) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            this.syncCount = (syncCountArray[0] << 8) | syncCountArray[1];

            return true;
        }

        /// <summary>
        /// Null resets the text and returns true. Any other text is appended on a new line (CRLF)
        /// and false is returned. Callers that only add information ignore that result, while
        /// ExternalRamTest uses it to set ret to false.
        /// </summary>
        private Boolean SetTestErrorMessage(String txt)
        {
            if (txt == null)
            {
                TestResults = "";

                return true;
            }

            if (String.IsNullOrWhiteSpace(TestResults))
            {
                TestResults = txt;
            } else
            {
                TestResults = String.Format("{0}\r\n{1}", TestResults, txt);
            }

            return false;
        }



        /// <summary>
        /// Writes the command with HardwareMessageWrite as its data, or with no data when that
        /// array is empty, then reads into HardwareMessageRead unless that array is empty; both
        /// steps use the plain vendor request.
        /// </summary>
        public Boolean MessageSend(ushort Command, ref Byte[] HardwareMessageWrite, ref Byte[] HardwareMessageRead)
        {
            if (HardwareMessageWrite.Length == 0)
            {
                if (this.usbFX2.WriteRequest(CommandDevice, Command) == false)
                    return this.SetErrorMessage(Message_CyUSBError);
            } else
            if (this.usbFX2.WriteRequest(CommandDevice, Command, 0, HardwareMessageWrite) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            return (HardwareMessageRead.Length == 0)
                   || this.usbFX2.ReadRequest(CommandDevice, Command, 0, ref HardwareMessageRead)
                   || this.SetErrorMessage(Message_CyUSBError);
        }

        public Boolean MessageSend(ushort Command, Byte Direction, ref Byte[] HardwareMessage)
        {
            // Commands whose high byte is 2 (0x2xx) go through the GPIF path, and all others go
            // through plain vendor requests. For example, 0x221 to 0x23D (the RAM banks) and 0x22D
            // (the LCD image) take the GPIF route, while 258 (capture parameters) does not.
            if ((byte)(Command >> 8) == 2)
            {
                var MessageGPIF = new Byte[1];
                // Every GPIF transfer is framed: GpifEnable, control byte 0xc1, the transfer
                // itself, then control byte 0x80.
                if (this.usbFX2.GpifEnable() == false)
                    return this.SetErrorMessage(Message_CyUSBError);
    
                MessageGPIF[0] = 0xc1;
                if (this.usbFX2.WriteRequest(CommandGpif, 0, 0, MessageGPIF) == false)
                    return this.SetErrorMessage(Message_CyUSBError);

                switch (Direction)
                {
                    case HardwareCommand.Direction.Write:
                        // A write uses the command's low byte plus 0x80, so 0x221 gives 0xA1, and
                        // the data then goes out on EP2. A read passes the low byte alone, 0x21,
                        // to ReadGpifFifo.
                        MessageGPIF[0] = (Byte)(0xff & (Command + 0x80));
                        if (this.usbFX2.WriteRequest(CommandGpif, 0, 0, MessageGPIF) == false)
                            return this.SetErrorMessage(Message_CyUSBError);

                        if (this.usbFX2.WriteEP2(ref HardwareMessage) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        break;

                    case HardwareCommand.Direction.Read:
                        MessageGPIF[0] = (Byte)(0xff & Command);
                        if (this.usbFX2.ReadGpifFifo(MessageGPIF[0], ref HardwareMessage) == false)
                            return this.SetErrorMessage(Message_CyUSBError);
                        break;
                }

                MessageGPIF[0] = 0x80;
                return this.usbFX2.WriteRequest(CommandGpif, 0, 0, MessageGPIF) || this.SetErrorMessage(Message_CyUSBError);
            }

            // Plain route for all other commands; a Direction that is neither Write nor Read sends
            // nothing and returns true.
            switch (Direction)
            {
                case HardwareCommand.Direction.Write:
                    if (this.usbFX2.WriteRequest(CommandDevice, Command, 0, HardwareMessage) == false)
                        return this.SetErrorMessage(Message_CyUSBError);
                    break;
                case HardwareCommand.Direction.Read:
                    if (this.usbFX2.ReadRequest(CommandDevice, Command, 0, ref HardwareMessage) == false)
                        return this.SetErrorMessage(Message_CyUSBError);
                    break;
            }
            
            return true;
        }

        /// <summary>
        /// Sends display text as a fixed 40-byte, NUL-terminated ASCII block. A 45-character text
        /// becomes 46 bytes, byte 39 is zeroed, and 39 characters are kept. Characters outside
        /// ASCII become '?'.
        /// </summary>
        public Boolean MessageSend(String Message)
        {
            var NewMessage = Encoding.ASCII.GetBytes(Message + '\0');
            var b = new Byte[40];

            if (NewMessage.Length > 40)
            {
                NewMessage[39] = 0;
                Buffer.BlockCopy(NewMessage, 0, b, 0, 40);
            } else
                Buffer.BlockCopy(NewMessage, 0, b, 0, NewMessage.Length);

            return this.usbFX2.WriteRequest(CommandDevice, HardwareCommand.LcdTextDisplay, 0, b) || this.SetErrorMessage(Message_CyUSBError);
        }
        
        /// <summary>
        /// Sends a command with no data.
        /// </summary>
        public Boolean MessageSend(ushort Command)
        {
            return this.usbFX2.WriteRequest(CommandDevice, Command) || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// A plain read with no write stage.
        /// </summary>
        public Boolean MessageGet(ushort Command, ref Byte[] HardwareMessageRead)
        {
            return this.usbFX2.ReadRequest(CommandDevice, Command, 0, ref HardwareMessageRead)
                   || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Reads two 15-byte NUL-terminated texts from the device and reports them. Each reply must
        /// hold a NUL within its 15 bytes, because the text ends at the first one.
        /// </summary>
        private Boolean C80F122FirmwareCheck(Action<String> progress, params Object[] TestParameters)
        {
            var ret = true;

            if (this.usbFX2 == null)
                return this.SetTestErrorMessage(Message_CyUSBError);

            this.MessageSend("Status: C8051F122 firmnware check");

            var b = new Byte[0];
            var s1 = new Byte[15];

            if (this.MessageSend(HardwareCommand.C8051F122FirmwareDate, ref b, ref s1) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            var s2 = new Byte[15];

            if (this.MessageSend(HardwareCommand.C8051F122FirmwareTime, ref b, ref s2) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "C8051F122 firmware version check",
                                              (ret)
                                                  ? Strings.ServiceTestFinishedOk
                                                  : Strings.ServiceTestFinishedErr));

            SetTestErrorMessage(String.Format("Compilation date: {0}, time: {1}", Encoding.Default.GetString(s1, 0, Array.IndexOf(s1, (byte)0)), Encoding.Default.GetString(s2, 0, Array.IndexOf(s2, (byte)0))));

            return true;
        }

        /// <summary>
        /// Echo test: the count byte goes out and must come back unchanged. Counts outside 0 to 255
        /// are rejected before any transfer.
        /// </summary>
        private Boolean InterfaceCpldTest(Action<String> progress, params Object[] TestParameters)
        {
            var count = (Int32)TestParameters[0];

            if (count < 0 || count > 255)
                return SetTestErrorMessage(Strings.ServiceTestI2cInterfaceWrongNumberTxt);

            // Earlier results are cleared only once the argument has passed the range check.
            SetTestErrorMessage(null);

            var test = new Byte[1];
            test[0] = (Byte) count;

            var bytes = new Byte[1];
            bytes[0] = 0;

            if (this.usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);

            this.MessageSend("Status: Cpld interface test");

            if (this.MessageSend(HardwareCommand.InterfaceCpldTest, HardwareCommand.Direction.Write, ref test) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.InterfaceCpldTest, HardwareCommand.Direction.Read, ref bytes) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            var ret = (bytes[0] == ((Byte) count));
            SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "Interface CPLD test",
                                              (ret)
                                                  ? Strings.ServiceTestFinishedOk
                                                  : String.Format(Strings.ServiceTestFinishedErr, 1)));

            SetTestErrorMessage(String.Format(Strings.ServiceTestInterfaceTestResult, bytes[0]));
            return ret;
        }
       

        /// <summary>
        /// The same echo check as InterfaceCpldTest, sent over the I2C test command.
        /// </summary>
        private Boolean InterfaceI2cTest(Action<String> progress, params Object[] TestParameters)
        {
            var count = (Int32) TestParameters[0];

            if (count < 0 || count > 255)
                return SetTestErrorMessage(Strings.ServiceTestI2cInterfaceWrongNumberTxt);

            SetTestErrorMessage(null);

            var test = new Byte[1];
            test[0] = (Byte) count;

            var bytes = new Byte[1];
            bytes[0] = 0;

            if (this.usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);

            this.MessageSend("Status: 'i2c' interface test");

            if (this.MessageSend(HardwareCommand.InterfaceI2cTest, HardwareCommand.Direction.Write, ref test) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.InterfaceI2cTest, HardwareCommand.Direction.Read, ref bytes) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            var ret = (bytes[0] == test[0]);
            SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "Interface 'i2c' test",
                                              (ret)
                                                  ? Strings.ServiceTestFinishedOk
                                                  : String.Format(Strings.ServiceTestFinishedErr, 1)));

            SetTestErrorMessage(String.Format(Strings.ServiceTestInterfaceTestResult, bytes[0]));
            return ret;
        }


        /// <summary>
        /// Writes a value from 0 to 15 through command 0x107 and reads the status lines back; the
        /// test passes when both bytes match.
        /// </summary>
        private Boolean StatusLinesTest(Action<String> progress, params Object[] TestParameters)
        {
            var count = (Int32) TestParameters[0];

            if (count < 0 || count > 15)
                return SetTestErrorMessage(Strings.ServiceTestStatusLinesWrongNumberTxt);

            SetTestErrorMessage(null);

            var test = new Byte[1];
            var bytes = new Byte[1];
            test[0] = (Byte) count;
            bytes[0] = (Byte) count;

            if (this.usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);

            this.MessageSend("Status: status lines test");

            if (this.MessageSend((ushort)0x107, HardwareCommand.Direction.Write, ref bytes) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.StatusLines, HardwareCommand.Direction.Read, ref test) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            bool ret = (test[0] == bytes[0]);
            SetTestErrorMessage(String.Format(Strings.ServiceTestFinished, "Status lines test",
                                              (ret)
                                                  ? Strings.ServiceTestFinishedOk
                                                  : String.Format(Strings.ServiceTestFinishedErr, 1)));
            SetTestErrorMessage(String.Format(Strings.ServiceTestInterfaceTestResult, test[0]));
            return ret;
        }       

        /// <summary>
        /// Parameters are the test type (0 to 2), the size (1 to 65535 bytes) and the bank (0 to
        /// 7). The pattern is written to the bank through the GPIF route and read back, and each
        /// mismatch is listed, with the test giving up after 50.
        /// </summary>
        private Boolean ExternalRamTest(Action<String> progress, params Object[] TestParameters)
        {
            var test = (Int32) TestParameters[0];
            var size = (Int32) TestParameters[1];
            var bank = (Int32) TestParameters[2];

            if (test < 0 || test > 2)
                return SetTestErrorMessage(Strings.ServiceTestRAMWrongTestType);

            if (size <= 0 || size > 65535)
                return SetTestErrorMessage(Strings.ServiceTestRAMWrongDataLength);

            if (bank < 0 || bank > 7)
                return SetTestErrorMessage(Strings.ServiceTestRAMWrongBankNumberTxt);            

            if (this.usbFX2 == null)
                return SetTestErrorMessage(Message_CyUSBError);

            SetTestErrorMessage(null);
            var bytesOut = new byte[size];
            var bytesIn = new byte[size];

            // Pattern 0 counts up: byte i is i mod 256.
            if (test == 0)
                for (int i = 0; i < size; i++)
                {
                    bytesOut[i] = (Byte) i;
                }

            if (test == 1)
            {
                var rand = new Random();
                for (int i = 0; i < size; i++)
                {
                    // Pattern 1 keeps the low 8 bits of a random Int32.
                    bytesOut[i] = (byte)rand.Next(Int32.MinValue, Int32.MaxValue);
                }
            }

            if (test == 2)
                for (int i = 0; i < size; i++)
                {
                    // Pattern 2 relies on the int shift count being taken mod 32: bytes 0 to 7 are
                    // 1, 2, 4 … 128, bytes 8 to 31 are 0, and byte 32 starts over at 1.
                    bytesOut[i] = (byte)(1 << i);
                }

            progress.Invoke(String.Format(Strings.MsgProgressTest, 10));

            UInt16 cmd = HardwareCommand.RamBank0;
            switch (bank)
            {
                case 0:
                    cmd = HardwareCommand.RamBank0;
                    break;
                case 1:
                    cmd = HardwareCommand.RamBank1;
                    break;
                case 2:
                    cmd = HardwareCommand.RamBank2;
                    break;
                case 3:
                    cmd = HardwareCommand.RamBank3;
                    break;
                case 4:
                    cmd = HardwareCommand.RamBank4;
                    break;
                case 5:
                    cmd = HardwareCommand.RamBank5;
                    break;
                case 6:
                    cmd = HardwareCommand.RamBank6;
                    break;
                case 7:
                    cmd = HardwareCommand.RamBank7;
                    break;
                default:
                    cmd = HardwareCommand.RamBank0;
                    break;
            }

            if (this.MessageSend(cmd, HardwareCommand.Direction.Write, ref bytesOut) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            progress.Invoke(String.Format(Strings.MsgProgressTest, 90));

            if (this.MessageSend(cmd, HardwareCommand.Direction.Read, ref bytesIn) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            Boolean ret = true;
            Int32 errc = 0;
            for (int i = 0; i < size; i++)
            {
                if (bytesOut[i] != bytesIn[i])
                {
                    errc++;
                    // The 51st mismatch ends the test with the more-errors message; each of the
                    // first 50 adds a line and sets ret to false.
                    if (errc > 50)
                        return SetTestErrorMessage(String.Format(Strings.ServiceTestMoreErrors, String.Format(Strings.ServiceTestFinishedErr, errc)));
                    ret = SetTestErrorMessage(String.Format(Strings.ServiceTestRAMVerificationErrors, i, bytesOut[i], bytesIn[i]));
                }
            }
            if (ret)
            {    SetTestErrorMessage(String.Format("External Ram test for bank {2}", "External Ram test for bank " + bank.ToString(), Strings.ServiceTestFinishedOk, bank.ToString()));
            }

            return ret;
        }
        
        /// <summary>
        /// Sends the file to RAM bank 3 behind 32 768 bytes of 0xFF, then sends the file length as
        /// two little-endian bytes with the Lcd command. Example: a 1 000-byte file sends 33 768
        /// bytes and the length bytes 0xE8, 0x03; lengths above 65 535 keep only their low 16 bits.
        /// Closing the reader closes the file.
        /// </summary>
        public Boolean LcdFirmwareWrite(String FileName)
        {
            var fs = new FileStream(FileName, FileMode.Open);
            var fileLength = (int)fs.Length;

            var size = new byte[2];
            size[0] = (byte)fileLength;
            size[1] = (byte)(fileLength >> 8);
            var ce = new Byte[32768 + fileLength];

            int i;

            for (i = 0; i < 32768; i++)
                ce[i] = 0xff;

            var br = new BinaryReader(fs);
            br.Read(ce, 32768, fileLength);
            br.Close();

            if (this.MessageSend(HardwareCommand.RamBank3, HardwareCommand.Direction.Write, ref ce) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            return this.MessageSend(HardwareCommand.Lcd, HardwareCommand.Direction.Write, ref size) || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// Splits the file: the first 65 536 bytes go to RAM bank 5 and the rest to bank 6, then
        /// Firmware is sent. The file must be at least 65 536 bytes long, or the second array gets
        /// a negative length and the constructor throws. Example: a 100 000-byte file splits into
        /// 65 536 and 34 464 bytes.
        /// </summary>
        private Boolean SlFirmwareWrite(String FileName)
        {
            var fs = new FileStream(FileName, FileMode.Open);
            var fileLength = (int)fs.Length;

            var flash = new Byte[fileLength];
            var flash1 = new Byte[65536];
            var flash2 = new Byte[fileLength - flash1.Length];

            var br = new BinaryReader(fs);
            br.Read(flash, 0, flash.Length);
            
            Array.Copy(flash, 0, flash1, 0, 65536);
            Array.Copy(flash, 65536, flash2, 0, flash.Length - 65536);
            br.Close();

            if (this.MessageSend(Strings.LcdC8051F122writingTxt) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.RamBank5, HardwareCommand.Direction.Write, ref flash1) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            if (this.MessageSend(HardwareCommand.RamBank6, HardwareCommand.Direction.Write, ref flash2) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            return this.MessageSend(HardwareCommand.Firmware) || this.SetErrorMessage(Message_CyUSBError);
        }

        /// <summary>
        /// The display text is sent first, and a failure there skips the erase command.
        /// </summary>
        private Boolean FlashSpiErase(String FileName)
        {
            if (this.MessageSend(Strings.LcdC8051F122FlashDiscEraseTxt) == false)
                return this.SetErrorMessage(Message_CyUSBError);

            return this.MessageSend(HardwareCommand.C8051F122FlashDiscErase) || this.SetErrorMessage(Message_CyUSBError);
        }


        /// <summary>
        /// Sends the records of the sensors at the given SensorDB indexes (-1 marks an unused
        /// slot) into RAM bank 7 (GPIF command 0x23D), 64 bytes each: the name at 0 and the
        /// description at 24 (ASCII, at most 23 characters, NUL-padded), Sensitivity1 at 48 and
        /// Sensitivity2 at 52 (Single, little-endian), the sensor type at 56. Then 0x112 with the
        /// record count.
        /// </summary>
        public void FlashSpiSensorsDataBaseSend(int[] indexes)
        {
            // Negative indexes are dropped and the rest keep their order, so record n belongs to
            // the n-th index in use.
            var used = Array.FindAll(indexes, i => i >= 0);
            // The array starts zeroed, which supplies the NUL padding and the unwritten bytes 57
            // to 63 of each record.
            var records = new Byte[64 * used.Length];
            for (var n = 0; n < used.Length; n++)
            {
                var sensor = this.sensorBase[used[n]];
                var name = Encoding.ASCII.GetBytes(sensor.Name);
                var description = Encoding.ASCII.GetBytes(sensor.Description);
                // At most 23 bytes are copied per text, so byte 23 of each 24-byte field stays
                // NUL.
                Buffer.BlockCopy(name, 0, records, 64 * n, Math.Min(name.Length, 23));
                Buffer.BlockCopy(description, 0, records, 64 * n + 24, Math.Min(description.Length, 23));
                BitConverter.GetBytes((Single)sensor.Sensitivity1).CopyTo(records, 64 * n + 48);
                BitConverter.GetBytes((Single)sensor.Sensitivity2).CopyTo(records, 64 * n + 52);
                records[64 * n + 56] = (Byte)sensor.SensorType;
            }
            // The count travels as a single byte, so more than 255 sensors would wrap around.
            var count = new[] { (Byte)used.Length };

            // The || chain stops at the first failed send; the method returns nothing, and a
            // failure shows up only as status text.
            if (this.MessageSend(Strings.LcdC8051F122writingTxt) == false ||
                this.MessageSend(HardwareCommand.RamBank7, HardwareCommand.Direction.Write, ref records) == false ||
                this.MessageSend((ushort)0x112, HardwareCommand.Direction.Write, ref count) == false)
                this.SetErrorMessage(Message_CyUSBError);
        }
    }
}
