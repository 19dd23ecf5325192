/*
 * Presents one analog channel: its signal statistics from a measure, and its gain, probe,
 * coupling, FFT window and auto-range options. Channel must be set first, because every option key
 * and the measure calls use the channel index it derives. Each option setter stores the index,
 * passes it to SetOption and calls RequestOptionsSync with its own property name.
 * OnOptionsSyncRequired in other instances matches that name and re-reads the value from
 * Coordinator.HardwareOptions. InitFromMeasure turns raw values into rounded text with unit
 * prefixes. SetDefaults, ReadOptions and WriteOptions move the same five option keys through an
 * option bag.
 */
using System;
using System.Windows;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Calculations;
using Infrastructure.Resources;

namespace ComponentsWPF.Device.ViewModels
{
    public class SignalParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown for every value until a measure has been applied.
        /// </summary>
        private const string EmptyValue = "n.a";
        private OptionList _channelgainlist = null;
        private OptionList _channelprobelist = null;
        private OptionList _channelcouplinglist = null;
        private OptionList _channelwindowlist = null;
        /// <summary>
        /// Selected indices are compared before assignment in the setters, so writing back the same
        /// value causes no option write and no sync request.
        /// </summary>
        private int _channelgainselectedindex = 0;
        private int _channelprobeselectedindex = 0;
        private bool channelGainIsAutoRangeOn;
        private int _channelcouplingselectedindex = 0;
        private int _channelwindowselectedindex = 0;
        private bool _alloptionsenabled = false;
        private Visibility _spvisibility = Visibility.Visible;
        private Visibility _windowvisibility = Visibility.Visible;
        private Visibility _probecouplingvisibility = Visibility.Visible;

        private string _signature;
        /// <summary>
        /// Stays 0 (channel A) until Channel is assigned; all option keys are indexed by it.
        /// </summary>
        private int _channelnumber = 0;
        private string _channel = null;
        private Measure UsedMeasure = null;
        /*Raw Valuses*/
        private double AVGVal = 0.0;
        private double RMSVal = 0.0;
        private double PkPkVal = 0.0;
        private double MaxVal = 0.0;
        private double MinVal = 0.0;
        private double FrequencyVal = 0.0;
        /// <summary>
        /// Drives the red and green LED properties; refreshed only in InitFromMeasure.
        /// </summary>
        private bool ChannelOverRanged = false;

        /// <summary>
        /// Coordinator is used here without a null check, so it must be available when the base
        /// constructor has run.
        /// </summary>
        public SignalParametersViewModel(int tg)
            : base(tg)
        {
            TextAVG = EmptyValue;
            TextRMS = EmptyValue;
            TextPkPk = EmptyValue;
            TextMax = EmptyValue;
            TextMin = EmptyValue;
            TextFrequency = EmptyValue;

            // The window selector starts hidden and probe/coupling shown.
            WindowVisibility = Visibility.Collapsed;
            ProbeCouplingVisibility = Visibility.Visible;

            ChannelGainList = Coordinator.GetOptionList(OptionListKey.olkChannelGain, null, false);
            ChannelProbeList = Coordinator.GetOptionList(OptionListKey.olkChannelProbe, null, false);
            ChannelCouplingList = Coordinator.GetOptionList(OptionListKey.olkChannelCoupling, null, false);
            ChannelWindowList = Coordinator.GetOptionList(OptionListKey.olkChannelWindow, null, false);
            // Strong subscription (true), so DeregisterComponents must unsubscribe for the
            // instance to be released.
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe(OnOptionsSyncRequired, true);
            // Set after the lists so the enabled state, including IsGainSelectionEnabled, is
            // raised once everything is bound.
            AllOptionsEnabled = true;
        }

        public override void DeregisterComponents()
        {
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe(OnOptionsSyncRequired);
            base.DeregisterComponents();
        }
        /*OptionLists*/

        public OptionList ChannelGainList
        {
            get { return _channelgainlist; }
            private set { _channelgainlist = value; RaisePropertyChanged("ChannelGainList"); }
        }

        public OptionList ChannelProbeList
        {
            get { return _channelprobelist; }
            private set { _channelprobelist = value; RaisePropertyChanged("ChannelProbeList"); }
        }
        public OptionList ChannelCouplingList
        {
            get { return _channelcouplinglist; }
            private set { _channelcouplinglist = value; RaisePropertyChanged("ChannelCouplingList"); }
        }

        public OptionList ChannelWindowList
        {
            get { return _channelwindowlist; }
            private set { _channelwindowlist = value; RaisePropertyChanged("ChannelWindowList"); }
        }

        /// <summary>
        /// Trace: instance P sets 2, writes the option and requests a sync. Instance Q reads 2 from
        /// HardwareOptions, and its setter writes and requests again. P then reads 2, which equals
        /// its value, so the guard ends the exchange.
        /// </summary>
        public int ChannelGainSelectedIndex
        {
            get { return _channelgainselectedindex; }
            set
            {
                if (!Object.Equals(_channelgainselectedindex, value))
                {
                    _channelgainselectedindex = value;
                    RaisePropertyChanged("ChannelGainSelectedIndex");
                    SetOption("AnalogChannelGain", _channelnumber, ChannelGainSelectedIndex);
                    RequestOptionsSync("ChannelGainSelectedIndex");
                }
            }
        }

        public int ChannelProbeSelectedIndex
        {
            get { return _channelprobeselectedindex; }
            set
            {
                if (!Object.Equals(_channelprobeselectedindex, value))
                {
                    _channelprobeselectedindex = value;
                    RaisePropertyChanged("ChannelProbeSelectedIndex");
                    SetOption("AnalogChannelProbe", _channelnumber, ChannelProbeSelectedIndex);
                    RequestOptionsSync("ChannelProbeSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Also raises IsGainSelectionEnabled, which turns off manual gain selection while
        /// auto-range is on.
        /// </summary>
        public bool ChannelGainIsAutoRangeOn {
            get { return channelGainIsAutoRangeOn; }
            set {
                if (channelGainIsAutoRangeOn != value) {
                    channelGainIsAutoRangeOn = value;
                    RaisePropertyChanged("ChannelGainIsAutoRangeOn","IsGainSelectionEnabled");
                    SetOption("AnalogChannelGainAutoRange", _channelnumber, channelGainIsAutoRangeOn);
                    RequestOptionsSync("ChannelGainIsAutoRangeOn");
                }
            }
        }

        public int ChannelCouplingSelectedIndex
        {
            get { return _channelcouplingselectedindex; }
            set
            {
                if (!Object.Equals(_channelcouplingselectedindex, value))
                {
                    _channelcouplingselectedindex = value;
                    RaisePropertyChanged("ChannelCouplingSelectedIndex");
                    SetOption("AnalogChannelCoupling", _channelnumber, ChannelCouplingSelectedIndex);
                    RequestOptionsSync("ChannelCouplingSelectedIndex");
                }
            }
        }

        public int ChannelWindowSelectedIndex
        {
            get { return _channelwindowselectedindex; }
            set
            {
                if (!Object.Equals(_channelwindowselectedindex, value))
                {
                    _channelwindowselectedindex = value;
                    RaisePropertyChanged("ChannelWindowSelectedIndex");
                    SetOption("AnalogFftWindow", _channelnumber, ChannelWindowSelectedIndex);
                    RequestOptionsSync("ChannelWindowSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Raises IsGainSelectionEnabled too, since that value is derived from this flag.
        /// </summary>
        public bool AllOptionsEnabled
        {
            get
            {
                return (_alloptionsenabled);
            }
            set
            {
                if (_alloptionsenabled != value)
                {
                    _alloptionsenabled = value;
                    RaisePropertyChanged("AllOptionsEnabled", "IsGainSelectionEnabled");
                }
            }
        }

        /// <summary>
        /// Example: options enabled and auto-range off gives true; auto-range on gives false
        /// whatever AllOptionsEnabled is.
        /// </summary>
        public bool IsGainSelectionEnabled
        {
            get
            {
                return (_alloptionsenabled && !channelGainIsAutoRangeOn);
            }
        }

        /// <summary>
        /// These visibility setters raise PropertyChanged on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public Visibility SPVisibility
        {
            get { return _spvisibility; }
            set
            {
                _spvisibility = value;
                RaisePropertyChanged("SPVisibility");
            }
        }

        public Visibility WindowVisibility
        {
            get { return _windowvisibility; }
            set
            {
                _windowvisibility = value;
                RaisePropertyChanged("WindowVisibility");
            }
        }

        public Visibility ProbeCouplingVisibility
        {
            get { return _probecouplingvisibility; }
            set
            {
                _probecouplingvisibility = value;
                RaisePropertyChanged("ProbeCouplingVisibility");
            }
        }

        /*Signal_Parameters Values from Helper*/

        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }

        /// <summary>
        /// The index is the first character's distance from 'A': "A" gives 0 and "B" gives 1. Any
        /// index other than 0 gets the channel B header. Channel must be non-empty, or Channel[0]
        /// throws. ChannelHeader is set here without a change notification.
        /// </summary>
        public string Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                _channelnumber = Convert.ToInt32(Channel[0]) - Convert.ToInt32('A');
                ChannelHeader = _channelnumber == 0 ? Infrastructure.Resources.Strings.TabOptionsTxtChannelA : Infrastructure.Resources.Strings.TabOptionsTxtChannelB;
            }
        }

        /// <summary>
        /// With no measure both LEDs are collapsed; otherwise exactly one shows, green when not
        /// over-ranged and red when over-ranged.
        /// </summary>
        public Visibility LedGreenVisibility {
            get {
                if (UsedMeasure == null)
                    return Visibility.Collapsed;
                if(!ChannelOverRanged)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public Visibility LedRedVisibility {
            get {
                if (UsedMeasure == null)
                    return Visibility.Collapsed;
                if(!ChannelOverRanged)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// These auto-properties raise nothing themselves; InitFromMeasure raises all of them in
        /// one batch after filling them.
        /// </summary>
        public string ChannelHeader { get; set; }
        public string TextAVG { get; private set; }
        public string TextRMS { get; private set; }
        public string TextPkPk { get; private set; }
        public string TextMax { get; private set; }
        public string TextMin { get; private set; }
        public string TextFrequency { get; private set; }
        public string UnitAVG { get; private set; }
        public string UnitRMS { get; private set; }
        public string UnitPkPk { get; private set; }
        public string UnitMax { get; private set; }
        public string UnitMin { get; private set; }
        public string UnitFrequency { get; private set; }

        /// <summary>
        /// A null measure returns early and keeps the previous texts and units.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            UsedMeasure = msr;
            if (UsedMeasure == null)
                return;
            UsedMeasure.CalculateAnalogValues(_channelnumber,out RMSVal,out AVGVal,out PkPkVal,out MaxVal,out MinVal);
            FrequencyVal = UsedMeasure.getAnalogSignalFrequency(_channelnumber);
            double unit,roundedval;
            string unitstr;

            // Example: AVGVal 2500 reaches GetProperUnit as 2.5. The returned factor scales that
            // same 2.5 before RoundInUnit, and the returned prefix is joined with 'V'.
            unit = Helpers.GetProperUnit(AVGVal / 1000.0, out unitstr);
            roundedval = Helpers.RoundInUnit(AVGVal * unit / 1000.0);
            TextAVG = roundedval.ToString();
            UnitAVG = unitstr + 'V';

            unit = Helpers.GetProperUnit(RMSVal / 1000.0, out unitstr);
            roundedval = Helpers.RoundInUnit(RMSVal * unit / 1000.0);
            TextRMS = roundedval.ToString();
            UnitRMS = unitstr + 'V';

            unit = Helpers.GetProperUnit(PkPkVal / 1000.0, out unitstr);
            roundedval = Helpers.RoundInUnit(PkPkVal * unit / 1000.0);
            TextPkPk = roundedval.ToString();
            UnitPkPk = unitstr + 'V';

            unit = Helpers.GetProperUnit(MaxVal / 1000.0, out unitstr);
            roundedval = Helpers.RoundInUnit(MaxVal * unit / 1000.0);
            TextMax = roundedval.ToString();
            UnitMax = unitstr + 'V';

            unit = Helpers.GetProperUnit(MinVal / 1000.0, out unitstr);
            roundedval = Helpers.RoundInUnit(MinVal * unit / 1000.0);
            TextMin = roundedval.ToString();
            UnitMin = unitstr + 'V';

            // Frequency is scaled without the /1000 step and suffixed "Hz".
            unit = Helpers.GetProperUnit(FrequencyVal, out unitstr);
            roundedval = Helpers.RoundInUnit(FrequencyVal * unit);
            TextFrequency = roundedval.ToString();
            UnitFrequency = unitstr + "Hz";
            // Over-range is read last, and both LED properties are included in the batch below so
            // the indicator updates with the values.
            ChannelOverRanged = UsedMeasure.IsOverRanged(_channelnumber);
            RaisePropertyChanged("TextAVG", "TextRMS", "TextPkPk", "TextMax", "TextMin", "TextFrequency", "UnitAVG", "UnitRMS", 
                "UnitPkPk", "UnitMax", "UnitMin", "UnitFrequency", "LedGreenVisibility", "LedRedVisibility");
        }

        void OnOptionsSyncRequired(object ob)
        {
            // Item1 is the instance that made the change and Item2 the property name. The sender
            // itself is skipped, and nothing happens without a coordinator or hardware options.
            // Unknown names match no case and are ignored.
            Tuple<ViewModelBase, string> tup = ob as Tuple<ViewModelBase, string>;
            if (tup == null)
                return;
            if (tup.Item1 == this)
                return;
            if (Coordinator == null)
                return;
            if (Coordinator.HardwareOptions == null)
                return;

            switch (tup.Item2)
            {
                case "ChannelGainSelectedIndex":
                    // Assigning through the property means a changed value is also written and
                    // re-broadcast by this instance, and the equality guard stops further rounds.
                    ChannelGainSelectedIndex =
                        Coordinator.HardwareOptions.IntOption("AnalogChannelGain", _channelnumber);
                    break;
                case "ChannelProbeSelectedIndex":
                    ChannelProbeSelectedIndex =
                        Coordinator.HardwareOptions.IntOption("AnalogChannelProbe", _channelnumber);
                    break;
                case "ChannelCouplingSelectedIndex":
                    ChannelCouplingSelectedIndex =
                        Coordinator.HardwareOptions.IntOption("AnalogChannelCoupling", _channelnumber);
                    break;
                case "ChannelWindowSelectedIndex":
                    ChannelWindowSelectedIndex =
                        Coordinator.HardwareOptions.IntOption("AnalogFftWindow", _channelnumber);
                    break;
                case "ChannelGainIsAutoRangeOn":
                    // GetOption returns an object that is cast to bool, so a missing or non-bool
                    // value throws here.
                    ChannelGainIsAutoRangeOn =
                        (bool)Coordinator.HardwareOptions.GetOption("AnalogChannelGainAutoRange", _channelnumber);
                    break;
            }
        }

        /// <summary>
        /// Gain is written only when the bag has none for this channel, so an existing gain
        /// survives. Probe, coupling and window are reset to 0 and auto-range to false every time.
        /// </summary>
        public override void SetDefaults(OptionBag bag)
        {
            bag.SetOption("AnalogChannelProbe", _channelnumber, 0);
            if (!bag.HasOption("AnalogChannelGain", _channelnumber))
                bag.SetOption("AnalogChannelGain", _channelnumber, 0);
            bag.SetOption("AnalogChannelCoupling", _channelnumber, 0);
            bag.SetOption("AnalogFftWindow", _channelnumber, 0);
            bag.SetOption("AnalogChannelGainAutoRange", _channelnumber,false);
            base.SetDefaults(bag);
        }

        /// <summary>
        /// Each value goes through its property setter, so only values that differ from the current
        /// ones are written with SetOption and broadcast for sync. Gain is read before auto-range.
        /// </summary>
        public override void ReadOptions(OptionBag bag)
        {
            ChannelProbeSelectedIndex = bag.IntOption("AnalogChannelProbe", _channelnumber);
            ChannelGainSelectedIndex = bag.IntOption("AnalogChannelGain", _channelnumber);
            ChannelGainIsAutoRangeOn = (bool)bag.GetOption("AnalogChannelGainAutoRange", _channelnumber);
            ChannelCouplingSelectedIndex = bag.IntOption("AnalogChannelCoupling", _channelnumber);
            ChannelWindowSelectedIndex = bag.IntOption("AnalogFftWindow", _channelnumber);
            base.ReadOptions(bag);
        }

        /// <summary>
        /// Writes the same five keys that ReadOptions reads; auto-range is taken from the backing
        /// field, which holds the same value as the property.
        /// </summary>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption("AnalogChannelProbe", _channelnumber, ChannelProbeSelectedIndex);
            bag.SetOption("AnalogChannelGain", _channelnumber, ChannelGainSelectedIndex);
            bag.SetOption("AnalogChannelGainAutoRange", _channelnumber,channelGainIsAutoRangeOn);
            bag.SetOption("AnalogChannelCoupling", _channelnumber, ChannelCouplingSelectedIndex);
            bag.SetOption("AnalogFftWindow", _channelnumber, ChannelWindowSelectedIndex);
            base.WriteOptions(bag);
        }
    }
}
