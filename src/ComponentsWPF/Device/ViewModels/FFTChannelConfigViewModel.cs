/*
 * A view model for one analog channel's FFT settings that keeps per-channel options (gain, probe,
 * coupling, edge, FFT window, noise rejection, trigger level) in step between bound UI properties
 * and an option store keyed by channel number. Each selection setter writes its new index with
 * SetOption, and the gain, probe, coupling and window setters also call RequestOptionsSync;
 * OnOptionsSyncRequired answers such requests from other instances by reloading that property from
 * Coordinator.HardwareOptions. Trigger changes are published as AnalogTriggerMoved for channel A
 * or B unless QuietTrigger is set. Events received for this channel update the limits and level
 * silently. Until Channel is assigned, _channelnumber stays 0, so every option read or written
 * goes to index 0.
 */
using System;
using Microsoft.Practices.Prism.Events;
using System.Windows;
using System.Windows.Controls;

using Infrastructure.Base;

using Infrastructure;
using Infrastructure.Events;

namespace ComponentsWPF.Device.ViewModels
{
    public class FFTChannelConfigViewModel : ViewModelBase
    {
        #region private fields
        /// <summary>
        /// Each instance fills only one of these tokens, on its first Channel assignment;
        /// Asubscribed and Bsubscribed record which one, so DeregisterComponents unsubscribes just
        /// that one.
        /// </summary>
        private SubscriptionToken tokenA, tokenB;
        /// <summary>
        /// While true, TriggerValMoved refreshes the hint but does not publish AnalogTriggerMoved.
        /// It starts true so that setup in the constructor stays silent.
        /// </summary>
        private bool QuietTrigger = true;
        /// <summary>
        /// Limits the trigger event subscription to the first Channel assignment; later assignments
        /// change _channelnumber but keep the original filter.
        /// </summary>
        private bool ChannelSetupDone = false;
        private string _signature;
        private bool Asubscribed, Bsubscribed;
        private bool _scopeoptionsenabled;
        private int _channelnumber;
        private string _channel;
        private OptionList _channelgainlist;
        private OptionList _channelprobelist;
        private OptionList _channelcouplinglist;
        private OptionList _channeledgelist;
        private OptionList _channelwindowlist;
        private OptionList _noiserejectionlist;
        private int _channelgainselectedindex;
        private int _channelprobeselectedindex;
        private int _channelcouplingselectedindex;
        private int _channeledgeselectedindex;
        private int _channelwindowselectedindex;
        private int _noiserejectionselectedindex;
        private int _triggerlevel;
        private string _triggerlevelhint;
        private bool _triggerenabled;
        private int _triggermaxlevel;
        private int _triggerminlevel;
        #endregion

        public FFTChannelConfigViewModel(int tg) : base (tg)
        {
            // With no Coordinator the option lists stay null and no sync handler is registered;
            // the trigger setup below still runs. The sync subscription keeps a strong reference,
            // so it lasts until DeregisterComponents removes it.
            if (Coordinator != null)
            {
                ChannelGainList = Coordinator.GetOptionList(OptionListKey.olkChannelGain);
                ChannelProbeList = Coordinator.GetOptionList(OptionListKey.olkChannelProbe);
                ChannelCouplingList = Coordinator.GetOptionList(OptionListKey.olkChannelCoupling);
                ChannelEdgeList = Coordinator.GetOptionList(OptionListKey.olkChannelEdge);
                ChannelWindowList = Coordinator.GetOptionList(OptionListKey.olkChannelWindow);//1007
                NoiseRejectionList = Coordinator.GetOptionList(OptionListKey.olkNoiseRejection);
                Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe(OnOptionsSyncRequired, true);
            }
            // TriggerLevel = 0 equals the field's default, so its setter does nothing here:
            // TriggerValMoved does not run and TriggerLevelHint stays null until the level changes
            // or ResyncTrigger is called.
            QuietTrigger = true;
            TriggerMinLevel = -1;
            TriggerMaxLevel = 1;
            TriggerLevel = 0;
            TriggerEnabled = false;
            QuietTrigger = false;
        }

        public override void DeregisterComponents()
        {
            if (Asubscribed) { Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Unsubscribe(tokenA); }
            if (Bsubscribed) { Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Unsubscribe(tokenB); }
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe(OnOptionsSyncRequired);
            base.DeregisterComponents();
        }

        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }

        public bool ScopeOptionsEnabled
        {
            get { return _scopeoptionsenabled; }
            set { if (_scopeoptionsenabled != value) { _scopeoptionsenabled = value; RaisePropertyChanged("ScopeOptionsEnabled"); } }
        }

        public string Channel
        {
            get { return _channel; }
            set
            {
                _channel = value;
                // The first character's code minus 'A' gives "A" -> 0 and "B" -> 1. Any channel
                // other than A is handled as channel B below.
                _channelnumber = Convert.ToInt32(Channel[0]) - Convert.ToInt32('A');
                if (!ChannelSetupDone)
                {
                    if (_channelnumber == 0)
                    {
                        // The filter passes only events for channel A. Delivery on the publisher
                        // thread means the handler runs synchronously inside Publish.
                        tokenA = Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Subscribe(OnAnalogTriggerMoved, ThreadOption.PublisherThread, true, args => args.Channel == Infrastructure.Channel.A);
                        Asubscribed = true;
                    }
                    else
                    {
                        tokenB = Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Subscribe(OnAnalogTriggerMoved, ThreadOption.PublisherThread, true, args => args.Channel == Infrastructure.Channel.B);
                        Bsubscribed = true;
                    }
                    ChannelSetupDone = true;
                }
            }
        }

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

        public OptionList ChannelEdgeList
        {
            get { return _channeledgelist; }
            private set { _channeledgelist = value; RaisePropertyChanged("ChannelEdgeList"); }
        }

        public OptionList ChannelWindowList
        {
            get { return _channelwindowlist; }
            private set { _channelwindowlist = value; RaisePropertyChanged("ChannelWindowList"); }
        }

        public OptionList NoiseRejectionList
        {
            get { return _noiserejectionlist; }
            private set { _noiserejectionlist = value; RaisePropertyChanged("NoiseRejectionList"); }
        }

        public int ChannelGainSelectedIndex
        {
            get { return _channelgainselectedindex; }
            set
            {
                // Skipping equal values breaks feedback loops: when a sync reload sets the value
                // the property already holds, nothing is written or broadcast again.
                if (!Equals(_channelgainselectedindex, value))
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
                if (!Equals(_channelprobeselectedindex, value))
                {
                    _channelprobeselectedindex = value;
                    RaisePropertyChanged("ChannelProbeSelectedIndex");
                    SetOption("AnalogChannelProbe", _channelnumber, ChannelProbeSelectedIndex);
                    RequestOptionsSync("ChannelProbeSelectedIndex");
                }
            }
        }

        public int ChannelCouplingSelectedIndex
        {
            get { return _channelcouplingselectedindex; }
            set
            {
                if (!Equals(_channelcouplingselectedindex, value))
                {
                    _channelcouplingselectedindex = value;
                    RaisePropertyChanged("ChannelCouplingSelectedIndex");
                    SetOption("AnalogChannelCoupling", _channelnumber, ChannelCouplingSelectedIndex);
                    RequestOptionsSync("ChannelCouplingSelectedIndex");
                }
            }
        }

        public int ChannelEdgeSelectedIndex
        {
            get { return _channeledgeselectedindex; }
            set
            {
                if (!Equals(_channeledgeselectedindex, value))
                {
                    _channeledgeselectedindex = value;
                    RaisePropertyChanged("ChannelEdgeSelectedIndex");
                    // Edge, like noise rejection, is written but never broadcast, and
                    // OnOptionsSyncRequired has no case for it.
                    SetOption("AnalogChannelEdge", _channelnumber, ChannelEdgeSelectedIndex);
                }
            }
        }

        public int ChannelWindowSelectedIndex
        {
            get { return _channelwindowselectedindex; }
            set
            {
                if (!Equals(_channelwindowselectedindex, value))
                {
                    _channelwindowselectedindex = value;
                    RaisePropertyChanged("ChannelWindowSelectedIndex");
                    SetOption("AnalogFftWindow", _channelnumber, ChannelWindowSelectedIndex);
                    RequestOptionsSync("ChannelWindowSelectedIndex");
                }
            }
        }

        public int NoiseRejectionSelectedIndex
        {
            get { return _noiserejectionselectedindex; }
            set
            {
                if (!Equals(_noiserejectionselectedindex, value))
                {
                    _noiserejectionselectedindex = value;
                    RaisePropertyChanged("NoiseRejectionSelectedIndex");
                    SetOption("NoiseRejection", _channelnumber, NoiseRejectionSelectedIndex);
                }
            }
        }

        public int TriggerLevel
        {
            get { return _triggerlevel; }
            set 
            {
                // The field is stored first so that TriggerValMoved publishes and formats the new
                // level. The UI is then told about both the level and the header derived from it,
                // and the value is written as AnalogTriggerLevel.
                if (_triggerlevel != value)
                {
                    _triggerlevel = value;
                    TriggerValMoved();       
                    RaisePropertyChanged(new string[] { "TriggerLevel", "TriggerLevelHeader" });
                    SetOption("AnalogTriggerLevel", _channelnumber, TriggerLevel);
                }
            }
        }

        public string TriggerLevelHint
        {
            get { return _triggerlevelhint; }
            private set { if (_triggerlevelhint != value) { _triggerlevelhint = value; RaisePropertyChanged("TriggerLevelHint"); } }
        }

        public bool TriggerEnabled
        {
            get { return _triggerenabled; }
            // Notifies on every set, even without a change. The value becomes true only when an
            // AnalogTriggerMoved event for this channel is received.
            set { _triggerenabled = value; RaisePropertyChanged("TriggerEnabled"); }
        }

        public int TriggerMaxLevel
        {
            get { return _triggermaxlevel; }
            set { if (_triggermaxlevel != value) { _triggermaxlevel = value; RaisePropertyChanged("TriggerMaxLevel"); } }
        }

        public int TriggerMinLevel
        {
            get { return _triggerminlevel; }
            set { if (_triggerminlevel != value) { _triggerminlevel = value; RaisePropertyChanged("TriggerMinLevel"); } }
        }

        /// <summary>
        /// The level is in millivolts, e.g. 250 -&gt; "250 mV".
        /// </summary>
        public string TriggerLevelHeader
        {
            get
            {
                return string.Format("{0} mV", TriggerLevel);
            }
        }

        #region private methods

        /// <summary>
        /// Delivery is synchronous and filtered only by channel, so an instance that publishes also
        /// receives its own event. Its fields already match then, so only TriggerEnabled changes.
        /// </summary>
        private void OnAnalogTriggerMoved(AnalogTriggerMovedEventArgs args)
        {
            if (args != null)
            {
                // The previous QuietTrigger is saved and restored rather than reset to false, so
                // an event arriving during a quiet section does not unmute the rest of it. Being
                // quiet while applying the values keeps them from being published again.
                bool wasquiet = QuietTrigger;                
                QuietTrigger = true;
                TriggerMinLevel = args.TriggerMinLevel;
                TriggerMaxLevel = args.TriggerMaxLevel;
                TriggerLevel = args.TriggerLevel;
                TriggerEnabled = true;
                QuietTrigger = wasquiet;
            }
        }

        private void OnOptionsSyncRequired(object ob)
        {
            // The request is a (sender, property name) tuple. The sender is skipped so the
            // instance that caused the change does not reload itself. Assigning through the setter
            // writes via SetOption, and it syncs again only if the value really differs.
            var request = ob as Tuple<ViewModelBase, string>;
            if ((request != null) && (request.Item1 != this))
            {
                if ((Coordinator != null)
                && (Coordinator.HardwareOptions != null))
                {
                    var propname = request.Item2;
                    switch (propname)
                    {
                        case "ChannelGainSelectedIndex":
                            ChannelGainSelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogChannelGain", _channelnumber);
                            break;

                        case "ChannelProbeSelectedIndex":
                            ChannelProbeSelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogChannelProbe", _channelnumber);
                            break;

                        case "ChannelCouplingSelectedIndex":
                            ChannelCouplingSelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogChannelCoupling", _channelnumber);
                            break;

                        case "ChannelWindowSelectedIndex":
                            ChannelWindowSelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogFftWindow", _channelnumber);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Publishes this channel's current minimum, maximum and level unless QuietTrigger is set.
        /// It then always rebuilds TriggerLevelHint.
        /// </summary>
        private void TriggerValMoved()
        {
            if (_channelnumber == 0)
            {
                if (!QuietTrigger)
                    Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Publish(new AnalogTriggerMovedEventArgs(Infrastructure.Channel.A, _triggerminlevel, _triggermaxlevel, _triggerlevel));
            }
            else
			{
				if (!QuietTrigger)
                    Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Publish(new AnalogTriggerMovedEventArgs(Infrastructure.Channel.B, _triggerminlevel, _triggermaxlevel, _triggerlevel));
			}
            // Converts millivolts to volts, e.g. 250 -> 0.25. Helpers.GetProperUnit supplies a
            // multiplier and a prefix; the scaled value is rounded and shown with the prefix and
            // "V".
            double tl = TriggerLevel / 1000d;
            string unit;
            var multiplier = Helpers.GetProperUnit(tl, out unit);
            tl *= multiplier;
            TriggerLevelHint = Helpers.RoundInUnit(tl).ToString() + " " + unit + "V";
        }

        #endregion

        /// <summary>
        /// Builds a range symmetric about zero whose size is the level's magnitude. For example,
        /// itl = -300 gives min -300, max 300, level -300, and itl = 200 gives min -200, max 200,
        /// level 200. With itl = 0 all three are 0. Nothing is published, but if the level changes
        /// the setter still refreshes the hint.
        /// </summary>
        private void SetupInitialTrigger(int itl)
        {
            QuietTrigger = true;
            if (itl < 0)
            {
                TriggerMinLevel = itl;
                TriggerMaxLevel = -itl;
                TriggerLevel = itl;
            }
            else
            {
                TriggerMinLevel = -itl;
                TriggerMaxLevel = itl;
                TriggerLevel = itl;
            }
            QuietTrigger = false;
        }

        /// <summary>
        /// Publishes the current trigger (unless quiet) and rebuilds the hint even when the level
        /// has not changed.
        /// </summary>
        public void ResyncTrigger()
        {
            TriggerValMoved();
        }

        #region public overrides

        /// <summary>
        /// Probe, coupling, edge, window and noise rejection are reset to 0 unconditionally, while
        /// an existing gain value is kept. The trigger is reset to a zero range, but
        /// AnalogTriggerLevel is not written to the bag here.
        /// </summary>
        public override void SetDefaults(OptionBag bag)
        {
            bag.SetOption("AnalogChannelProbe", _channelnumber, 0);
            if (!bag.HasOption("AnalogChannelGain", _channelnumber))
                bag.SetOption("AnalogChannelGain", _channelnumber, 0);
            bag.SetOption("AnalogChannelCoupling", _channelnumber, 0);
            bag.SetOption("AnalogChannelEdge", _channelnumber, 0);
            bag.SetOption("AnalogFftWindow", _channelnumber, 0);
            bag.SetOption("NoiseRejection", _channelnumber, 0);
            SetupInitialTrigger(0);
            base.SetDefaults(bag);
        }

        /// <summary>
        /// Reading through the setters means each changed index is also written through SetOption,
        /// and synced ones are broadcast. After the quiet SetupInitialTrigger, the explicit
        /// TriggerValMoved publishes the loaded level (QuietTrigger is false again) and refreshes
        /// the hint even if the level was unchanged.
        /// </summary>
        public override void ReadOptions(OptionBag bag)
        {
            ChannelProbeSelectedIndex = bag.IntOption("AnalogChannelProbe", _channelnumber);
            ChannelGainSelectedIndex = bag.IntOption("AnalogChannelGain", _channelnumber);
            ChannelCouplingSelectedIndex = bag.IntOption("AnalogChannelCoupling", _channelnumber);
            ChannelEdgeSelectedIndex = bag.IntOption("AnalogChannelEdge", _channelnumber);
            ChannelWindowSelectedIndex = bag.IntOption("AnalogFftWindow", _channelnumber);
            NoiseRejectionSelectedIndex = bag.IntOption("NoiseRejection", _channelnumber);
            var level = bag.IntOption("AnalogTriggerLevel", _channelnumber);
            SetupInitialTrigger(level);
            TriggerValMoved();           
            base.ReadOptions(bag);
        }

        /// <summary>
        /// Uses the same keys as ReadOptions and also stores the trigger level, so a later
        /// ReadOptions rebuilds the symmetric trigger range from it.
        /// </summary>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption("AnalogChannelProbe", _channelnumber, ChannelProbeSelectedIndex);
            bag.SetOption("AnalogChannelGain", _channelnumber, ChannelGainSelectedIndex);
            bag.SetOption("AnalogChannelCoupling", _channelnumber, ChannelCouplingSelectedIndex);
            bag.SetOption("AnalogChannelEdge", _channelnumber, ChannelEdgeSelectedIndex);
            bag.SetOption("AnalogFftWindow", _channelnumber, ChannelWindowSelectedIndex);
            bag.SetOption("NoiseRejection", _channelnumber, NoiseRejectionSelectedIndex);
            bag.SetOption("AnalogTriggerLevel", _channelnumber, TriggerLevel);
            base.WriteOptions(bag);
        }

        #endregion
    }
}
