/*
 * Backs the acquisition and trigger settings panel of a capture device. It fills option lists from
 * the coordinator, exposes each setting as a bindable property, and forwards every change into the
 * option store through SetOption. Several values are derived rather than entered: the pre-trigger
 * point count follows BufferSize and PrePostPercent, and the acquisition time text follows buffer
 * size, rate, device mode and generator frequency. Each of these recalculations republishes the
 * trigger cursor position. Delays, frequencies and the sequence length are published as
 * PropertyChangeRequest messages, which this class also consumes, with a flag that stops it from
 * publishing again while it applies one. ReadOptions and WriteOptions map the properties to an
 * OptionBag by key, and DeregisterComponents releases the three subscriptions made in the
 * constructor.
 */
using System;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Events;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace LogicDAQ.ViewModels
{
    /// <summary>
    /// Most setters below follow one pattern: return when the value is unchanged, store it, raise
    /// PropertyChanged, forward it with SetOption under a fixed key, and for some settings also
    /// recompute derived values or call RequestOptionsSync.
    /// </summary>
    public class TriggerSetupViewModel : ViewModelBase
    {
        /// <summary>
        /// True only while OnPropertyChangeRequest is applying an incoming request. The setters
        /// that publish PropertyChangeRequest check it, so applying a message does not publish a
        /// new one that would come straight back through this object's own subscription.
        /// </summary>
        private bool PropertyChangeRequestActive;
        /// <summary>
        /// Sent with every NewCursorPosition message from SetupCursorT. It is null until a caller
        /// assigns it.
        /// </summary>
        public CursorGroup UsedCursorGroup { get; set; }

        /// <summary>
        /// Everything in the body depends on Coordinator. When it is null, the option lists stay
        /// null and no events are subscribed, so any member that reads the lists or the coordinator
        /// requires a non-null Coordinator.
        /// </summary>
        public TriggerSetupViewModel(int tg) : base(tg)
        {
            if (Coordinator != null)
            {
                DeviceModeList = Coordinator.GetOptionList(OptionListKey.olkDeviceMode, null);
                SamplingRateList = Coordinator.GetOptionList(OptionListKey.olkSamplingRates, null);
                InterLevelConditionList = Coordinator.GetOptionList(OptionListKey.olkInterLevelCondition, null, false);
                DigitalInputTresholdList = Coordinator.GetOptionList(OptionListKey.olkDigitalInputTreshold, null, false);
                NoiseRejectionList = Coordinator.GetOptionList(OptionListKey.olkNoiseRejection, null, false);
                PinAuxList = Coordinator.GetOptionList(OptionListKey.olkPinAuxConnection, null, false);
                PGResolutionList = Coordinator.GetOptionList(OptionListKey.olkPGResolution, null, false);
                DigitalOutputTresholdList = Coordinator.GetOptionList(OptionListKey.olkDigitalOutputTreshold, null, false);
                TimeUnitsList = Coordinator.GetOptionList(OptionListKey.olkTimeUnits, null, false);
                FrequencyUnitsList = Coordinator.GetOptionList(OptionListKey.olkFrequencyUnits, null, false);

                // The second argument to Prism's Subscribe keeps a strong reference to this
                // subscriber. The aggregator therefore holds this object until
                // DeregisterComponents unsubscribes all three handlers.
                Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Subscribe(OnPropertyChangeRequest, true);
                Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Subscribe(OnArenaFileChanged, true);
                Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe(OnOptionsSyncRequired, true);


                // The device mode list takes its work mode from the hardware, keyed by the
                // device's options text. The work mode is applied before the selected index is
                // re-validated with CheckSelected, so the check runs against the new mode.
                DeviceModeList.WorkMode = Coordinator.UsedHardware.GetOptionListWorkMode(OptionListKey.olkDeviceMode,
                    new Tuple<string>(Coordinator.UsedDeviceInfo.OptionsText));
                DeviceModeSelectedIndex = DeviceModeList.CheckSelected(DeviceModeSelectedIndex);

                // SetupDependencies refreshes this flag again after defaults are set and after
                // options are read.
                IsLoggerEnabled = Coordinator.UsedDeviceInfo.IsDevicePresent;
                AllOptionsEnabled = true;
                // -1 marks the pattern length as not yet known. The PGSequenceLength setter reads
                // it lazily from the hardware options. PGSequenceMaxLen starts at two digits until
                // that happens.
                MaxPGLen = -1;
                PGSequenceMaxLen = 2;
            }
        }

        /// <summary>
        /// Removes exactly the three handlers the constructor registered, then lets the base class
        /// release its own components. Coordinator is read without a null check here, so this
        /// requires the instance to have been built with a coordinator.
        /// </summary>
        public override void DeregisterComponents()
        {
            Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Unsubscribe(OnPropertyChangeRequest);
            Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Unsubscribe(OnArenaFileChanged);
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe(OnOptionsSyncRequired);
            base.DeregisterComponents();
        }
        /// <summary>
        /// The option lists are assigned only in the constructor. Their setters are private and
        /// raise PropertyChanged so that bindings pick up the lists created there.
        /// </summary>
        private OptionList _devicemodelist;
        public OptionList DeviceModeList
        {
            get { return _devicemodelist; }
            private set { _devicemodelist = value; RaisePropertyChanged("DeviceModeList"); }
        }
        private OptionList _samplingratelist;
        public OptionList SamplingRateList
        {
            get { return _samplingratelist; }
            private set { _samplingratelist = value; RaisePropertyChanged("SamplingRateList"); }
        }
        private OptionList _interlevelconditionlist;
        public OptionList InterLevelConditionList
        {
            get { return _interlevelconditionlist; }
            private set { _interlevelconditionlist = value; RaisePropertyChanged("InterLevelConditionList"); }
        }
        private OptionList _digitalinputtresholdlist;
        public OptionList DigitalInputTresholdList
        {
            get { return _digitalinputtresholdlist; }
            private set { _digitalinputtresholdlist = value; RaisePropertyChanged("DigitalInputTresholdList"); }
        }
        private OptionList _noiserejectionlist;
        public OptionList NoiseRejectionList
        {
            get { return _noiserejectionlist; }
            private set { _noiserejectionlist = value; RaisePropertyChanged("NoiseRejectionList"); }
        }
        private OptionList _pinauxlist;
        public OptionList PinAuxList
        {
            get { return _pinauxlist; }
            private set { _pinauxlist = value; RaisePropertyChanged("PinAuxList"); }
        }
        private OptionList _pgresolutionlist;
        public OptionList PGResolutionList
        {
            get { return _pgresolutionlist; }
            private set { _pgresolutionlist = value; RaisePropertyChanged("PGResolutionList"); }
        }
        private OptionList _digitaloutputtresholdlist;
        public OptionList DigitalOutputTresholdList
        {
            get { return _digitaloutputtresholdlist; }
            private set { _digitaloutputtresholdlist = value; RaisePropertyChanged("DigitalOutputTresholdList"); }
        }
        private OptionList _timeunitslist;
        public OptionList TimeUnitsList
        {
            get { return _timeunitslist; }
            private set { _timeunitslist = value; RaisePropertyChanged("TimeUnitsList"); }
        }
        private OptionList _frequencyunitslist;
        public OptionList FrequencyUnitsList
        {
            get { return _frequencyunitslist; }
            private set { _frequencyunitslist = value; RaisePropertyChanged("FrequencyUnitsList"); }
        }
        /// <summary>
        /// Index into DeviceModeList. CalcAcquisitionTime and SetupDependencies read the selected
        /// entry's payload as a DeviceModeType.
        /// </summary>
        private int _devicemodeselectedindex;
        public int DeviceModeSelectedIndex
        {
            get { return _devicemodeselectedindex; }
            set
            {
                if (!Equals(_devicemodeselectedindex, value))
                {
                    _devicemodeselectedindex = value;
                    RaisePropertyChanged("DeviceModeSelectedIndex");
                    // The acquisition time depends on the device mode, because the 2xRAM modes
                    // use twice the memory per sample.
                    CalcAcquisitionTime();
                    // SetupDependencies runs last because it switches the sampling rate list to
                    // the work mode of the new device mode and may move SamplingRateSelectedIndex.
                    // If the index moves, that setter recomputes the acquisition time again with
                    // the corrected rate.
                    SetOption("DeviceMode", DeviceModeSelectedIndex);
                    SetupDependencies("DeviceModeSelectedIndex");
                }
            }
        }
        private int _samplingrateselectedindex;
        public int SamplingRateSelectedIndex
        {
            get { return _samplingrateselectedindex; }
            set
            {
                if (!Equals(_samplingrateselectedindex, value))
                {
                    _samplingrateselectedindex = value;
                    // Both AUX flags are computed from this index, so their change is announced in
                    // the same notification.
                    RaisePropertyChanged("SamplingRateSelectedIndex", "AUXInputEnabled", "AUXOutputEnabled");
                    CalcAcquisitionTime();
                    SetOption("SamplingClock", SamplingRateSelectedIndex);
                    // This name matches a case in OnOptionsSyncRequired, which reloads the index
                    // from HardwareOptions under the SamplingClock key.
                    RequestOptionsSync("SamplingRateSelectedIndex");
                }
            }
        }
        private int _interlevelconditionselectedindex;
        /// <summary>
        /// This property and the next few selection indexes only store the index and forward it
        /// with SetOption. No derived value in this class depends on them.
        /// </summary>
        public int InterLevelConditionSelectedIndex
        {
            get { return _interlevelconditionselectedindex; }
            set
            {
                if (!Equals(_interlevelconditionselectedindex, value))
                {
                    _interlevelconditionselectedindex = value;
                    RaisePropertyChanged("InterLevelConditionSelectedIndex");
                    SetOption("InterlevelCondition", InterLevelConditionSelectedIndex);
                }
            }
        }
        private int _digitalinputtresholdselectedindex;
        public int DigitalInputTresholdSelectedIndex
        {
            get { return _digitalinputtresholdselectedindex; }
            set
            {
                if (!Equals(_digitalinputtresholdselectedindex, value))
                {
                    _digitalinputtresholdselectedindex = value;
                    RaisePropertyChanged("DigitalInputTresholdSelectedIndex");
                    SetOption("DigitalInputTreshold", DigitalInputTresholdSelectedIndex);
                }
            }
        }
        private int _noiserejectionselectedindex;
        public int NoiseRejectionSelectedIndex
        {
            get { return _noiserejectionselectedindex; }
            set
            {
                if (!Equals(_noiserejectionselectedindex, value))
                {
                    _noiserejectionselectedindex = value;
                    RaisePropertyChanged("NoiseRejectionSelectedIndex");
                    SetOption("NoiseRejection", NoiseRejectionSelectedIndex);
                }
            }
        }
        private int _pinauxselectedindex;
        public int PinAuxSelectedIndex
        {
            get { return _pinauxselectedindex; }
            set
            {
                if (!Equals(_pinauxselectedindex, value))
                {
                    _pinauxselectedindex = value;
                    RaisePropertyChanged("PinAuxSelectedIndex");
                    SetOption("PinAux", PinAuxSelectedIndex);
                }
            }
        }
        private int _pgresolutionselectedindex;
        public int PGResolutionSelectedIndex
        {
            get { return _pgresolutionselectedindex; }
            set
            {
                if (!Equals(_pgresolutionselectedindex, value))
                {
                    _pgresolutionselectedindex = value;
                    RaisePropertyChanged("PGResolutionSelectedIndex");
                    SetOption("PGResolution", PGResolutionSelectedIndex);
                }
            }
        }
        private int _digitaloutputtresholdselectedindex;
        public int DigitalOutputTresholdSelectedIndex
        {
            get { return _digitaloutputtresholdselectedindex; }
            set
            {
                if (!Equals(_digitaloutputtresholdselectedindex, value))
                {
                    _digitaloutputtresholdselectedindex = value;
                    RaisePropertyChanged("DigitalOutputTresholdSelectedIndex");
                    SetOption("DigitalOutputTreshold", DigitalOutputTresholdSelectedIndex);
                }
            }
        }
        /// <summary>
        /// Changing only the unit re-sends the delay: the stored number stays the same but is
        /// normalized with the new unit. A delay of 5 therefore becomes a different normalized
        /// value when another unit is selected.
        /// </summary>
        private int _interleveldelaytimeunitselectedindex;
        public int InterLevelDelayTimeUnitSelectedIndex
        {
            get { return _interleveldelaytimeunitselectedindex; }
            set
            {
                if (!Equals(_interleveldelaytimeunitselectedindex, value))
                {
                    _interleveldelaytimeunitselectedindex = value;
                    RaisePropertyChanged("InterLevelDelayTimeUnitSelectedIndex");
                    SetOption("InterlevelDelayValue", Helpers.NormalizedTime(InterLevelDelay, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList));
                }
            }
        }
        private int _triggerdelaytimeunitselectedindex;
        public int TriggerDelayTimeUnitSelectedIndex
        {
            get { return _triggerdelaytimeunitselectedindex; }
            set
            {
                if (!Equals(_triggerdelaytimeunitselectedindex, value))
                {
                    _triggerdelaytimeunitselectedindex = value;
                    RaisePropertyChanged("TriggerDelayTimeUnitSelectedIndex");
                    SetOption("TriggerDelayValue", Helpers.NormalizedTime(TriggerDelay, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList));
                }
            }
        }
        private int _generatorinputfrequencyUnitSelectedIndex;
        public int GeneratorInputFrequencyUnitSelectedIndex
        {
            get { return _generatorinputfrequencyUnitSelectedIndex; }
            set
            {
                if (!Equals(_generatorinputfrequencyUnitSelectedIndex, value))
                {
                    _generatorinputfrequencyUnitSelectedIndex = value;
                    RaisePropertyChanged("GeneratorInputFrequencyUnitSelectedIndex");
                    // As with the delay units, a new frequency unit re-sends the unchanged number
                    // normalized in that unit. The cast truncates the result to an int before it
                    // is stored.
                    var t = Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
                    SetOption("GIFValue", (int)t);
                }
            }
        }
        private int _generatoroutputfrequencyUnitSelectedIndex;
        public int GeneratorOutputFrequencyUnitSelectedIndex
        {
            get { return _generatoroutputfrequencyUnitSelectedIndex; }
            set
            {
                if (!Equals(_generatoroutputfrequencyUnitSelectedIndex, value))
                {
                    _generatoroutputfrequencyUnitSelectedIndex = value;
                    RaisePropertyChanged("GeneratorOutputFrequencyUnitSelectedIndex");
                    // Same conversion as for the input frequency unit, under the GOFValue key.
                    var t = (int)Helpers.NormalizedFrequency(GeneratorOutputFrequency, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList);
                    SetOption("GOFValue", t);
                }
            }
        }
        private string _deviceheadermodedescription;
        public string DeviceHeaderModeDescription
        {
            get { return _deviceheadermodedescription; }
            set
            {
                if (_deviceheadermodedescription != value)
                {
                    _deviceheadermodedescription = value;
                    RaisePropertyChanged("DeviceHeaderModeDescription");
                }
            }
        }
        /// <summary>
        /// Rebuilt on every get and has no field of its own. The BufferSize setter raises its
        /// change notification together with its own.
        /// </summary>
        public string BufferDeviceHeader
        {
            get { return Strings.TabOptionsTxtBufferSize+": " + BufferSize; }
        }
        /// <summary>
        /// With PrePostPercent 30, this reads "Pre:  30%  |  Post:  70%", because the labels carry
        /// their own spaces and the format adds more.
        /// </summary>
        public string BufferPrePostHeader
        {
            get { return string.Format("{0} {1}%  | {2} {3}%", "Pre: ", PrePostPercent, " Post: ", 100 - PrePostPercent); }
        }
        /// <summary>
        /// Combines the three GM flags into one mode number. The getter checks GM0 first, then GM1,
        /// and returns 2 otherwise. The setter turns the other flags off, then the matching one on.
        /// </summary>
        public int GeneralMode
        {
            get
            {
                if (GM0)
                    return 0;
                return GM1 ? 1 : 2;
            }
            set
            {
                // The guard compares against the mode derived from the flags, so assigning the
                // current mode changes nothing. Any value other than 0 or 1 falls to the default
                // branch, so 5 selects the same mode as 2.
                if (GeneralMode != value)
                    switch (value)
        {
                        case 0:
                            {
                                // Assignment chains right to left, so the last-named flag is
                                // cleared first. While this runs, all three flags can be false at
                                // once and GeneralMode would read 2. Each flag that actually
                                // changes calls RequestOptionsSync, so one mode switch usually
                                // issues two requests: one for the flag turned off and one for the
                                // flag turned on.
                                GM1 = GM2 = false;
                                GM0 = true;
                                break;
                            }
                        case 1:
                            {
                                GM0 = GM2 = false;
                                GM1 = true;
                                break;
                            }
                        default:
                            {
                                GM0 = GM1 = false;
                                GM2 = true;
                                break;
                            }
                    }
            }
        }
        /// <summary>
        /// Starts true, so a new instance reports GeneralMode 0 before any setter has run.
        /// </summary>
        private bool _gm0 = true;
        public bool GM0
        {
            get { return _gm0; }
            set
            {
                if (_gm0 != value)
                {
                    _gm0 = value;
                    RaisePropertyChanged("GM0");
                    // Only the flag being switched on writes GeneralMode, and clearing a flag
                    // writes nothing. The stored mode is therefore the number of the most recently
                    // enabled flag.
                    if (_gm0) SetOption("GeneralMode", 0);
                    // Both the on and the off transition request a sync under the name that
                    // OnOptionsSyncRequired maps back to GeneralMode.
                    RequestOptionsSync("CaptureModeSelectedIndex");
                }
            }
        }
        private bool _gm1;
        public bool GM1
        {
            get { return _gm1; }
            set
            {
                if (_gm1 != value)
                {
                    _gm1 = value;
                    RaisePropertyChanged("GM1");
                    if (_gm1) SetOption("GeneralMode", 1);
                    RequestOptionsSync("CaptureModeSelectedIndex");
                }
            }
        }
        private bool _gm2;
        public bool GM2
        {
            get { return _gm2; }
            set
            {
                if (_gm2 != value)
                {
                    _gm2 = value;
                    RaisePropertyChanged("GM2");
                    if (_gm2) SetOption("GeneralMode", 2);
                    RequestOptionsSync("CaptureModeSelectedIndex");
                }
            }
        }
        private int _buffermaxsize;
        public int BufferMaxSize
        {
            get { return _buffermaxsize; }
            set
            {
                if (_buffermaxsize != value)
                {
                    _buffermaxsize = value;
                    RaisePropertyChanged("BufferMaxSize");
                }
            }
        }
        private string _acquisitionTime;
        public string AcquisitionTime
        {
            get { return _acquisitionTime; }
            set
            {
                if (_acquisitionTime != value)
                {
                    _acquisitionTime = value;
                    RaisePropertyChanged("AcquisitionTime");
                }
            }
        }
        private int _buffersize;
        public int BufferSize
        {
            get { return _buffersize; }
            set
            {
                if (_buffersize != value)
                {
                    _buffersize = value;
                    // The clamp runs after the equality check, so any request below 4096, for
                    // example 1000, ends as 4096. SetOption, the derived values and the
                    // notifications all see the clamped size.
                    if (_buffersize < 4096) _buffersize = 4096;
                    // SetupPrePost recomputes the pre-trigger point count for the new size, and
                    // CalcAcquisitionTime the duration. Both paths end in SetupCursorT, so the
                    // cursor follows the new buffer.
                    SetupPrePost();
                    SetOption("BufferSize", BufferSize);
                    CalcAcquisitionTime();
                    RaisePropertyChanged("BufferSize", "BufferDeviceHeader");
                }
            }
        }
        private int _prepostpercent;
        /// <summary>
        /// The option store keeps the complement, PostTriggerPercent, so 30 here is written as 70.
        /// SetupPrePost clamps the derived point count to the buffer, so percentages outside 0 to
        /// 100 end at 0 or at BufferSize points.
        /// </summary>
        public int PrePostPercent // in percent!!
        {
            get { return _prepostpercent; }
            set
            {
                if (_prepostpercent != value)
                {
                    _prepostpercent = value;
                    SetupPrePost();
                    RaisePropertyChanged("PrePostPercent","BufferPrePostHeader");
                    SetOption("PostTriggerPercent", 100-PrePostPercent);
                    }
            }
        }
        private int _prepost;
        /// <summary>
        /// Private and written only by SetupPrePost. Every change moves the trigger cursor through
        /// SetupCursorT.
        /// </summary>
        private int PrePost // in points!!! to avoid accumulationed roundings!!!
        {
            get { return _prepost; }
            set
            {
                if (_prepost != value)
                {
                    _prepost = value;
                    SetupCursorT();
                    RaisePropertyChanged("PrePost");
                }
            }
        }
        /// <summary>
        /// Whenever a rate is selected, exactly one of the two AUX flags is true: the input flag
        /// only for the last entry of SamplingRateList, the output flag for every earlier entry.
        /// With no selection (-1) both are false. Both getters read SamplingRateList.Count, so the
        /// list must exist.
        /// </summary>
        public bool AUXInputEnabled
        {
            get
            {
                return SamplingRateSelectedIndex >= 0 && SamplingRateSelectedIndex == SamplingRateList.Count - 1;
            }
        }
        public bool AUXOutputEnabled
        {
            get
            {
                return SamplingRateSelectedIndex >= 0 && SamplingRateSelectedIndex < SamplingRateList.Count - 1;
            }
        }
        /// <summary>
        /// These enable flags are plain bindable state. Of them, only AllOptionsEnabled is set in
        /// this class, to true in the constructor.
        /// </summary>
        private bool _scopeoptionsenabled;
        public bool ScopeOptionsEnabled
        {
            get { return _scopeoptionsenabled; }
            set
            {
                if (_scopeoptionsenabled != value)
                {
                    _scopeoptionsenabled = value;
                    RaisePropertyChanged("ScopeOptionsEnabled");
                }
            }
        }
        private bool _logicoptionsenabled;
        public bool LogicOptionsEnabled
        {
            get { return _logicoptionsenabled; }
            set
            {
                if (_logicoptionsenabled != value)
                {
                    _logicoptionsenabled = value;
                    RaisePropertyChanged("LogicOptionsEnabled");
                }
            }
        }
        private bool _pgoptionsenabled;
        public bool PGOptionsEnabled
        {
            get { return _pgoptionsenabled; }
            set
            {
                if (_pgoptionsenabled != value)
                {
                    _pgoptionsenabled = value;
                    RaisePropertyChanged("PGOptionsEnabled");
                }
            }
        }
        private bool _alloptionsenabled;
        public bool AllOptionsEnabled
        {
            get { return _alloptionsenabled; }
            set
            {
                if (_alloptionsenabled != value)
                {
                    _alloptionsenabled = value;
                    RaisePropertyChanged("AllOptionsEnabled");
                }
            }
        }
        /// <summary>
        /// The logger settings are forwarded one to one under their own names. When no device is
        /// present, SetupDependencies resets every one of them except LogFileName to off or zero.
        /// </summary>
        private bool _logstoponerror;
        public bool LogStopOnError
        {
            get { return _logstoponerror; }
            set
            {
                if (_logstoponerror != value)
                {
                    _logstoponerror = value;
                    RaisePropertyChanged("LogStopOnError");
                    SetOption("LogStopOnError", LogStopOnError);
                }
            }
        }
        private bool _logfftdisable;
        public bool LogFFTDisable
        {
            get { return _logfftdisable; }
            set
            {
                if (_logfftdisable != value)
                {
                    _logfftdisable = value;
                    RaisePropertyChanged("LogFFTDisable");
                    SetOption("LogFFTDisable", LogFFTDisable);
                }
            }
        }
        private bool _IsLogger;
        public bool IsLogger
        {
            get { return _IsLogger; }
            set
            {
                if (_IsLogger != value)
                {
                    _IsLogger = value;
                    RaisePropertyChanged("IsLogger");
                    SetOption("IsLogger", IsLogger);
                }
            }
        }
        /// <summary>
        /// Mirrors IsDevicePresent and is not written with SetOption or to the bag.
        /// </summary>
        private bool _isloggerenabled;
        public bool IsLoggerEnabled
        {
            get { return _isloggerenabled; }
            set
            {
                if (_isloggerenabled != value)
                {
                    _isloggerenabled = value;
                    RaisePropertyChanged("IsLoggerEnabled");
                }
            }
        }
        private int _logmaxtime;
        public int LogMaxTime
        {
            get { return _logmaxtime; }
            set
            {
                if (_logmaxtime != value)
                {
                    _logmaxtime = value;
                    RaisePropertyChanged("LogMaxTime");
                    SetOption("LogMaxTime", LogMaxTime);
                }
            }
        }
        private int _logmaxfilelen;
        public int LogMaxFileLen
        {
            get { return _logmaxfilelen; }
            set
            {
                if (_logmaxfilelen != value)
                {
                    _logmaxfilelen = value;
                    RaisePropertyChanged("LogMaxFileLen");
                    SetOption("LogMaxFileLen", LogMaxFileLen);
                }
            }
        }
        private int _logrefreshgap;
        public int LogRefreshGap
        {
            get { return _logrefreshgap; }
            set
            {
                if (_logrefreshgap != value)
                {
                    _logrefreshgap = value;
                    RaisePropertyChanged("LogRefreshGap");
                    SetOption("LogRefreshGap", LogRefreshGap);
                }
            }
        }
        private string _logfilename;
        public string LogFileName
        {
            get { return _logfilename; }
            set
            {
                if (_logfilename != value)
                {
                    _logfilename = value;
                    RaisePropertyChanged("LogFileName");
                    SetOption("LogFileName", LogFileName);
                }
            }
        }
        private bool _beepontrigger;
        public bool BeepOnTrigger
        {
            get { return _beepontrigger; }
            set
            {
                if (_beepontrigger != value)
                {
                    _beepontrigger = value;
                    RaisePropertyChanged("BeepOnTrigger");
                    SetOption("BeepOnTrigger", BeepOnTrigger);
                }
            }
        }
        private double _interleveldelay;
        public double InterLevelDelay
        {
            get { return _interleveldelay; }
            set
            {
                if (_interleveldelay != value)
                {
                    // SetOption and the published request receive the limited, normalized time,
                    // while the field keeps the value as assigned. A value that
                    // LimitedNormalizedTime restricts is therefore shown unchanged but forwarded
                    // in its limited form.
                    var t = Helpers.LimitedNormalizedTime(value, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList);
                    SetOption("InterlevelDelayValue", t);
                    _interleveldelay = value;
                    RaisePropertyChanged("InterLevelDelay");
                    // Outside a request, the normalized value is published and arrives back in
                    // OnPropertyChangeRequest. That handler splits it again into a unit index and
                    // a number, so the delay may be redisplayed in whichever unit DenormalizedTime
                    // chooses.
                    if (!PropertyChangeRequestActive)
                        Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>("InterLevelDelay", t));
                }
            }
        }
        private double _triggerdelay;
        public double TriggerDelay
        {
            get { return _triggerdelay; }
            set
            {
                if (_triggerdelay != value)
                {
                    // Same flow as InterLevelDelay, under the TriggerDelayValue key and the
                    // TriggerDelay request name.
                    var t = Helpers.LimitedNormalizedTime(value, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList);
                    SetOption("TriggerDelayValue", t);
                    _triggerdelay = value;
                    RaisePropertyChanged("TriggerDelay");
                    if (!PropertyChangeRequestActive)
                        Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>("TriggerDelay", t));
                }
            }
        }
        private int _generatoredge;
        public int GeneratorEdge
        {
            get { return _generatoredge; }
            set
            {
                if (_generatoredge != value)
                {
                    _generatoredge = value;
                    RaisePropertyChanged("GeneratorEdge");
                    SetOption("GeneratorEdge", GeneratorEdge);
                }
            }
        }
        private double _generatorinputfrequency;
        public double GeneratorInputFrequency
        {
            get { return _generatorinputfrequency; }
            set
            {
                if (_generatorinputfrequency != value)
                {
                    var t = Helpers.NormalizedFrequency(value, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
                    SetOption("GIFValue", (int)t);
                    _generatorinputfrequency = value;
                    RaisePropertyChanged("GeneratorInputFrequency");
                    // CalcAcquisitionTime uses the input frequency when the selected rate's
                    // payload rate is 0, so the acquisition time is refreshed here. The output
                    // frequency setter below does not affect it.
                    CalcAcquisitionTime();
                    if (!PropertyChangeRequestActive)
                        Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>( "GeneratorInputFrequency", t));
                }
            }
        }
        private double _generatoroutputfrequency;
        public double GeneratorOutputFrequency
        {
            get { return _generatoroutputfrequency; }
            set
            {
                if (_generatoroutputfrequency != value)
                {
                    var t = Helpers.NormalizedFrequency(value, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList);
                    SetOption("GOFValue", (int)t);
                    _generatoroutputfrequency = value;
                    RaisePropertyChanged("GeneratorOutputFrequency");
                    if (!PropertyChangeRequestActive)
                        Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>("GeneratorOutputFrequency", t));
                }
            }
        }
        private int _pgsequencelength;
        public int PGSequenceLength
        {
            get { return _pgsequencelength; }
            set
            {
                if (_pgsequencelength != value)
                {
                    _pgsequencelength = value;
                    // MaxPGLen stays -1 until a PGPattern array is found in HardwareOptions, and
                    // the lookup is retried on each change until then. PGSequenceMaxLen becomes
                    // the digit count of the pattern length; for example, 1024 entries give 4.
                    if (MaxPGLen < 0 && Coordinator != null && Coordinator.HardwareOptions != null)
                    {
                        var pgpattern = (int[])Coordinator.HardwareOptions.GetOption("PGPattern");
                        if (pgpattern != null)
                        {
                            MaxPGLen = pgpattern.Length;
                            PGSequenceMaxLen = MaxPGLen.ToString().Length;
                        }
                    }
                    if (MaxPGLen > 0)
                    {
                        // Out-of-range values are still stored and forwarded. The correction
                        // arrives as a PropertyChangeRequest carrying 0 for a negative value, or
                        // MaxPGLen for a larger one, which OnPropertyChangeRequest applies to this
                        // same property. With MaxPGLen 1024, assigning 2000 first stores 2000, and
                        // the request then sets 1024.
                        if ((_pgsequencelength > MaxPGLen) || (_pgsequencelength < 0))
                        {
                            if (_pgsequencelength < 0)
                            {
                                if (!PropertyChangeRequestActive)
                                    Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>( "PGSequenceLength", 0));
                            }
                            else
                                if (!PropertyChangeRequestActive)
                                    Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string, object>("PGSequenceLength", MaxPGLen));
                        }
                    }
                    // With Prism's default publisher-thread delivery, a correction published above
                    // has already been applied by the time these lines run. They then notify and
                    // forward the current, corrected value rather than the out-of-range one.
                    RaisePropertyChanged("PGSequenceLength");
                    SetOption("PGSequenceLength", PGSequenceLength);
                }
            }
        }

        private int MaxPGLen;
        private int _pgsequencemaxlen;
        /// <summary>
        /// Digit count of MaxPGLen, exposed for binding. It changes only when the pattern length is
        /// first read.
        /// </summary>
        public int PGSequenceMaxLen
        {
            get { return _pgsequencemaxlen; }
            set
            {
                if (_pgsequencemaxlen != value)
                {
                    _pgsequencemaxlen = value;
                    RaisePropertyChanged("PGSequenceMaxLen");
                }
            }
        }

        private bool _pgautolength;
        public bool PGAutoLength
        {
            get { return _pgautolength; }
            set
            {
                if (_pgautolength != value)
                {
                    _pgautolength = value;
                    RaisePropertyChanged("PGAutoLength");
                    SetOption("PGAutoLength", PGAutoLength);
                }
            }
        }
        /// <summary>
        /// Set only by OnArenaFileChanged and never forwarded to the options.
        /// </summary>
        private string _arenafilename;
        public string ArenaFileName
        {
            get { return _arenafilename; }
            set
            {
                if (_arenafilename != value)
                {
                    _arenafilename = value;
                    RaisePropertyChanged("ArenaFileName");
                }
            }
        }

        /// <summary>
        /// Builds a display string for how long the buffer lasts. It returns "?" when no rate or
        /// mode is selected, or when the rate resolves to 0. The setters of the device mode, the
        /// rate, the buffer size and the input frequency call it, because the result depends on all
        /// of them.
        /// </summary>
        private void CalcAcquisitionTime()
        {
            var res = "?";
            if (SamplingRateSelectedIndex < 0)
            {
                AcquisitionTime = res;
                return;
            }
            if (DeviceModeSelectedIndex < 0)
            {
                AcquisitionTime = res;
                return;
            }
            var srsel = SamplingRateList[SamplingRateSelectedIndex];
            var smsel = DeviceModeList[DeviceModeSelectedIndex];
            if (srsel != null && smsel != null)
            {
                // The rate payload is read as a pair whose first item is the sample rate. The as
                // cast yields null for any other payload type.
                var d = srsel.PayLoad as System.Tuple<int, int>;
                // ReSharper disable once PossibleNullReferenceException
                var rate = d.Item1;
                // A rate of 0 means the clock comes from the generator input, so the rate is taken
                // from the normalized input frequency, truncated to an int. If that is also 0, the
                // text stays "?".
                if (rate == 0) // 0 = Generator
                {
                    var freq = Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
                    rate = (int)freq;
                }
                var dmtype = (DeviceModeType)smsel.PayLoad;
                var multiplier = Helpers.RAMMultiplier(dmtype); // 2xRam modes require double resources;
                // calculate acquisition time
                if (rate != 0)
                {
                    // Example: 65536 points at 1000000 samples per second in a 2xRAM mode gives
                    // 65536 / 1000000 × 2 = 0.131072 s.
                    double tm = (BufferSize/(double)rate)*multiplier;
                    string un;
                    // GetProperUnit returns a scale factor and a unit prefix for tm. For a kilo or
                    // mega prefix, the scaled value is multiplied back by 1000 or 1000000 and the
                    // prefix is dropped, so long times are shown in plain seconds.
                    var m = Helpers.GetProperUnit(tm, out un);
                    tm = tm * m;
                    if (un == "k")
                    {
                        tm = tm * 1000;
                        un = "";
                    }
                    if (un == "M")
                    {
                        tm = tm * 1000000;
                        un = "";
                    }
                    // RoundInUnit formats the scaled number. The prefix, which is empty after
                    // folding, is placed directly before "s".
                    res = Helpers.RoundInUnit(tm) + " " + un + "s";
                }
            }
            AcquisitionTime = res;
            // Reached whenever a mode and a rate are selected, even when the text stays "?", so
            // the trigger cursor is refreshed after each recalculation. The two early returns
            // above skip it.
            SetupCursorT();
        }
        /// <summary>
        /// Publishes the trigger cursor position in memory points. It is the pre-trigger point
        /// count times the RAM multiplier of the device mode, plus the hardware's trigger offset
        /// for the device mode and selected rate, clamped to the buffer.
        /// </summary>
        private void SetupCursorT()
        {
            // The offset comes from the hardware for the coordinator's current device mode and the
            // selected rate index. Without hardware it is 0.
            var trigOffset = 0;
            if (Coordinator.UsedHardware != null)
            trigOffset = (int) Coordinator.UsedHardware.GetOption(OptionKey.okTriggerOffset,
                    new Tuple<DeviceModeType, int>((DeviceModeType) Coordinator.UsedDeviceMode,
                        SamplingRateSelectedIndex));
            // The multiplier also comes from the coordinator's current device mode, not from
            // DeviceModeSelectedIndex.
            var multiplier = Helpers.RAMMultiplier((DeviceModeType)Coordinator.UsedDeviceMode);
            var prect = multiplier*PrePost + trigOffset;
            // Positions count memory points, so the upper limit is the buffer scaled by the
            // multiplier. With multiplier 2, BufferSize 65536, PrePost 65536 and offset 10, prect
            // is 131082 and is clamped to 131070.
            if (prect >= multiplier * BufferSize)
            {
                prect = multiplier * BufferSize - 2;
            }
            // A negative offset larger than the pre-trigger part would give a negative position,
            // so the position is floored at 0.
            if (prect < 0) 
                prect = 0;
            // Published on every call, even when the position has not changed.
            Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(false, CursorType.T, prect, UsedCursorGroup));
        }
        /// <summary>
        /// Re-derives the settings that depend on the device mode. An empty name requests a full
        /// refresh after defaults or a read; the device mode index name means only that index
        /// changed.
        /// </summary>
        private void SetupDependencies(string propname)
        {
            if ((propname == "") || (propname == "DeviceModeSelectedIndex"))
            {
                // _devicemodeselectedindex must be a valid index into the list here. Its payload
                // is the device mode, whose number selects the sampling rate work mode.
                var dmt = (DeviceModeType)DeviceModeList[_devicemodeselectedindex].PayLoad;
                var smt = (string)DeviceModeList[_devicemodeselectedindex].DisplayValue;
                var wsm = Coordinator.UsedHardware.GetOptionListWorkMode(OptionListKey.olkSamplingRates, new Tuple<int>((int)dmt));
                SamplingRateList.WorkMode = wsm;
                // The sync name is "WM_" followed by the work mode's text form.
                // OnOptionsSyncRequired in this class has no case for names of this form.
                RequestOptionsSync("WM_" + wsm);
                // Re-validating after the work mode changes lets CheckSelected replace a rate
                // index the new mode does not offer. If the index changes, its setter recalculates
                // the acquisition time and requests a sync.
                SamplingRateSelectedIndex = SamplingRateList.CheckSelected(SamplingRateSelectedIndex);
                if (propname == "")
                {
                    // On a full refresh, the pre-trigger point count is rebuilt from the current
                    // buffer size and percentage, which also republishes the trigger cursor if the
                    // count changes.
                    SetupPrePost();
                    IsLoggerEnabled = Coordinator.UsedDeviceInfo.IsDevicePresent;
                    // Without a device, the logger settings are forced off and zeroed through
                    // their setters, so each reset is also forwarded with SetOption. LogFileName
                    // keeps its value.
                    if (!Coordinator.UsedDeviceInfo.IsDevicePresent)
                    {
                        IsLogger = false;
                        LogStopOnError = false;
                        LogFFTDisable = false;
                        LogMaxTime = 0;
                        LogMaxFileLen = 0;
                        LogRefreshGap = 0;
                    }
                }
            }
        }
        private void SetupPrePost()
        {
            // The percentage is applied to the buffer and rounded to a whole point, then bit 0 is
            // cleared so the count is even. For example, BufferSize 4098 at 50% gives 2049, which
            // is stored as 2048.
            var t = (int)System.Math.Round(BufferSize*(PrePostPercent/100.0),0);
            t = t & (~1);
            // The clamps keep the count within 0 to BufferSize even for percentages outside 0 to
            // 100. A negative product such as -3 becomes -4 after clearing bit 0, then 0.
            if (t < 0) t = 0;
            if (t > BufferSize) t = BufferSize;
            PrePost = t;
        }

        /// <summary>
        /// Applies a request published by the setters above. The payload holds the normalized
        /// value, which is split back into a number and a unit index. Payloads that are not a
        /// string and object pair are ignored, and unknown names only toggle the flag.
        /// </summary>
        private void OnPropertyChangeRequest(object ob)
        {
            var tp = ob as Tuple<string, object>;
            if (tp != null)
            {
                var s = tp.Item1;
                PropertyChangeRequestActive = true;
                switch (s)
                {
                    case "InterLevelDelay":
                        {
                            var pt = (double)tp.Item2;
                            int d;
                            pt = Helpers.DenormalizedTime(pt, out d, TimeUnitsList);
                            // The unit is set before the value so that the value setter normalizes
                            // with the new unit. Meanwhile, the unit setter briefly forwards the
                            // old number in the new unit, and the value setter then overwrites it.
                            InterLevelDelayTimeUnitSelectedIndex = d;
                            InterLevelDelay = pt;
                            break;
                        }
                    case "TriggerDelay":
                        {
                            var pt = (double)tp.Item2;
                            int d;
                            pt = Helpers.DenormalizedTime(pt, out d, TimeUnitsList);
                            TriggerDelayTimeUnitSelectedIndex = d;
                            TriggerDelay = pt;
                            break;
                        }
                    case "GeneratorInputFrequency":
                        {
                            var pt = (double)tp.Item2;
                            int d;
                            pt = Helpers.DenormalizedFrequency(pt, out d, FrequencyUnitsList);
                            GeneratorInputFrequencyUnitSelectedIndex = d;
                            GeneratorInputFrequency = pt;
                            break;
                        }
                    case "GeneratorOutputFrequency":
                        {
                            var pt = (double)tp.Item2;
                            int d;
                            pt = Helpers.DenormalizedFrequency(pt, out d, FrequencyUnitsList);
                            GeneratorOutputFrequencyUnitSelectedIndex = d;
                            GeneratorOutputFrequency = pt;
                            break;
                        }
                    case "PGSequenceLength":
                        {
                            var sl = (int)tp.Item2;
                            // Setting 0 first makes the next assignment differ from the stored
                            // value, so the setter's clamping logic runs even when sl equals the
                            // current length. The extra notification covers the case where sl is 0
                            // and neither assignment changed anything.
                            PGSequenceLength = 0;
                            PGSequenceLength = sl;
                            RaisePropertyChanged("PGSequenceLength");
                            break;

                        }
                }
                // Reset after the switch, so setters called outside a request publish again.
                PropertyChangeRequestActive = false;
            }
        }
        /// <summary>
        /// ArenaFileChanged carries the new file name, which is only stored and announced.
        /// </summary>
        private void OnArenaFileChanged(string fnm)
        {
            ArenaFileName = fnm;
        }
        /// <summary>
        /// Requests whose first tuple item is this instance are ignored. Only two names are
        /// handled, both reloaded from HardwareOptions, and any other name is ignored.
        /// </summary>
        private void OnOptionsSyncRequired(object ob)
        {
            var tp = ob as Tuple<ViewModelBase, string>;
            if (tp != null && !ReferenceEquals(tp.Item1, this))
            {
                if (Coordinator != null && Coordinator.HardwareOptions != null)
                {
                    var v = tp.Item2;
                    switch (v)
                    {
                        case "SamplingRateSelectedIndex":
                            SamplingRateSelectedIndex = Coordinator.HardwareOptions.IntOption("SamplingClock");
                            break;
                        case "CaptureModeSelectedIndex":
                            // Assigning GeneralMode goes through the flag setters, which in turn
                            // call RequestOptionsSync for each flag that changes.
                            GeneralMode = Coordinator.HardwareOptions.IntOption("GeneralMode");
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// base.SetDefaults runs first, so the two sizes written afterwards for a missing device
        /// replace whatever the base placed in the bag. SetupDependencies then refreshes from the
        /// current properties, not from the bag.
        /// </summary>
        public override void SetDefaults(OptionBag bag)
        {
            base.SetDefaults(bag);
            if (!Coordinator.UsedDeviceInfo.IsDevicePresent)
            {
                bag.SetOption("BufferSize", 65536);
                bag.SetOption("FftBufferSize", 0);
            }
            SetupDependencies("");
        }

        /// <summary>
        /// Order matters. DeviceMode is read before SamplingClock because its setter re-validates
        /// the rate index against the new mode. Each time unit is read before its value. BufferSize
        /// is read before PrePostPercent, whose setter derives the point count from the buffer.
        /// Every assignment goes through a setter, so each value is also forwarded with SetOption
        /// and some publish a PropertyChangeRequest.
        /// </summary>
        public override void ReadOptions(OptionBag bag)
        {
            DeviceModeSelectedIndex = bag.IntOption("DeviceMode");
            SamplingRateSelectedIndex = bag.IntOption("SamplingClock");
            InterLevelConditionSelectedIndex = bag.IntOption("InterlevelCondition");
            DigitalInputTresholdSelectedIndex = bag.IntOption("DigitalInputTreshold");
            PinAuxSelectedIndex = bag.IntOption("PinAux");
            PGResolutionSelectedIndex = bag.IntOption("PGResolution");
            DigitalOutputTresholdSelectedIndex = bag.IntOption("DigitalOutputTreshold");
            int ti;
            // The bag holds delays in normalized form, as a boxed double. DenormalizedTime chooses
            // a unit index and returns the number in that unit.
            var tm = Helpers.DenormalizedTime((double)bag.GetOption("InterlevelDelayValue"), out ti, TimeUnitsList);
            InterLevelDelayTimeUnitSelectedIndex = ti;
            InterLevelDelay = tm;
            tm = Helpers.DenormalizedTime((double)bag.GetOption("TriggerDelayValue"), out ti, TimeUnitsList);
            TriggerDelayTimeUnitSelectedIndex = ti;
            TriggerDelay = tm;
            GeneralMode = bag.IntOption("GeneralMode");
            BufferSize = bag.IntOption("BufferSize");
            // The bag holds the post-trigger share, so a stored 70 becomes PrePostPercent 30.
            PrePostPercent = 100-bag.IntOption("PostTriggerPercent");
            BeepOnTrigger = (bool)bag.GetOption("BeepOnTrigger");
            GeneratorEdge = bag.IntOption("GeneratorEdge");
            // Frequencies are stored as ints and are converted back into a number and a unit index
            // before assignment.
            tm = Helpers.DenormalizedFrequency(bag.IntOption("GIFValue"), out ti, FrequencyUnitsList);
            GeneratorInputFrequencyUnitSelectedIndex = ti;
            GeneratorInputFrequency = tm;
            tm = Helpers.DenormalizedFrequency(bag.IntOption("GOFValue"), out ti, FrequencyUnitsList);
            GeneratorOutputFrequencyUnitSelectedIndex = ti;
            GeneratorOutputFrequency = tm;
            // A stored length outside the hardware pattern's range is clamped through the request
            // path described in the PGSequenceLength setter.
            PGSequenceLength = bag.IntOption("PGSequenceLength");
            PGAutoLength = (bool) bag.GetOption("PGAutoLength");
            IsLogger = (bool)bag.GetOption("IsLogger");
            LogStopOnError = (bool)bag.GetOption("LogStopOnError");
            LogFFTDisable = (bool)bag.GetOption("LogFFTDisable");
            LogMaxTime = bag.IntOption("LogMaxTime");
            LogMaxFileLen = bag.IntOption("LogMaxFileLen");
            LogRefreshGap = bag.IntOption("LogRefreshGap");
            LogFileName = bag.StringOption("LogFileName");

            // base.ReadOptions runs after every property of this class is set. SetupDependencies
            // runs last so the full refresh sees the loaded values.
            base.ReadOptions(bag);
            SetupDependencies("");
        }

        /// <summary>
        /// Mirror of ReadOptions under the same keys: delays and frequencies are written in
        /// normalized form, and the pre-trigger percentage as its complement.
        /// </summary>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption("DeviceMode", DeviceModeSelectedIndex);
            bag.SetOption("SamplingClock", SamplingRateSelectedIndex);
            bag.SetOption("InterlevelCondition", InterLevelConditionSelectedIndex);
            bag.SetOption("DigitalInputTreshold", DigitalInputTresholdSelectedIndex);
            bag.SetOption("PinAux", PinAuxSelectedIndex);
            bag.SetOption("PGResolution", PGResolutionSelectedIndex);
            bag.SetOption("DigitalOutputTreshold", DigitalOutputTresholdSelectedIndex);
            bag.SetOption("InterlevelDelayValue", Helpers.NormalizedTime(InterLevelDelay, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList));
            bag.SetOption("TriggerDelayValue", Helpers.NormalizedTime(TriggerDelay, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList));
            bag.SetOption("GeneralMode", GeneralMode);
            bag.SetOption("BufferSize", BufferSize);
            bag.SetOption("PostTriggerPercent", 100 - PrePostPercent);
            bag.SetOption("BeepOnTrigger", BeepOnTrigger);
            bag.SetOption("GeneratorEdge", GeneratorEdge);
            // The int cast truncates the normalized frequency toward zero, matching what the
            // frequency setters forward with SetOption.
            bag.SetOption("GIFValue", (int)Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList));
            bag.SetOption("GOFValue", (int)Helpers.NormalizedFrequency(GeneratorOutputFrequency, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList));
            bag.SetOption("PGSequenceLength", PGSequenceLength);
            bag.SetOption("PGAutoLength", PGAutoLength);
            bag.SetOption("IsLogger", IsLogger);
            bag.SetOption("LogStopOnError", LogStopOnError);
            bag.SetOption("LogFFTDisable", LogFFTDisable);
            bag.SetOption("LogMaxTime", LogMaxTime);
            bag.SetOption("LogMaxFileLen", LogMaxFileLen);
            bag.SetOption("LogRefreshGap", LogRefreshGap);
            bag.SetOption("LogFileName", LogFileName);

            base.WriteOptions(bag);
        }
    }
}
