/*
 * Coordinator builds, wires and then updates the view models of the scope module. CreateViewModels
 * registers every view model under a numeric ID from ViewModelTags. It links each cursor view
 * model to one of two cursor groups: the time-domain group "A" or the frequency-domain group "B".
 * It also sizes the per-channel arrays from a hardware option. The other overrides pass base-class
 * events on to these view models: a new measure goes to each InitFromMeasure, a device mode change
 * updates the trigger, digital list and FFT channel settings, a capture run state change enables
 * or disables options, and a tab change picks the zoom target. Only CreateViewModels fills the
 * fields, and most overrides use them without a null check, so it must run before them.
 */
using System;
using System.IO;
using System.Windows;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;

using ScopeDAQ.ViewModels;

using ComponentsWPF.Device.ViewModels;
using ComponentsWPF.ViewModels;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace ScopeDAQ
{
    internal class Coordinator : ViewModelCoordinatorBase
    {
        #region Naming scheme for viewmodel-instance IDS

        /// <summary>
        /// Single-instance view models use IDs 1 to 13. Each array of view models adds its index to
        /// a base ID, and these bases are 10 apart, so IDs stay unique only while each array holds
        /// at most ten entries.
        /// </summary>
        private enum ViewModelTags
        {
            vmtNone                                 = 0
            , vmtScopeDAQViewModel                  = 1
            , vmtCaptureViewModel                   = 2
            , vmtJumpViewModel                      = 3
            , vmtZoomViewModel                      = 4
            , vmtTriggerSetupViewModel              = 5
            , vmtDigitalChannelListViewModel        = 6
            , vmtAnalogCursorMeasurementsViewModel  = 7
            , vmtFFTAnalogCursorMeasurementsViewModel = 8
            , vmtSignalViewModel                    = 9
            , vmtFftViewModel                       = 10
            , vmtCursorGroupViewModel               = 11
            , vmtFftCursorGroupViewModel            = 12
            , vmtLocalStatusViewModel               = 13
            , vmtFFTChannelConfigViewModelA         = 100
            , vmtCursorDiffViewModelA               = 110
            , vmtCursorPosViewModelA                = 120
            , vmtFFTCursorDiffViewModelA            = 130
            , vmtFFTCursorPosViewModelA             = 140
            , vmtSignalParametersViewModelA         = 150
            , vmtFftParametersViewModelA            = 160

        }

        #endregion

        #region Module Properties

        /// <summary>
        /// Each cursor group gets two cursor difference controls. Each index i also becomes the
        /// letter 'A'+i in the signature, so 2 gives the suffixes "_A" and "_B".
        /// </summary>
        private const int CursorDiffControls = 2;
        private const int CursorPosControls = 2;

        private ScopeDAQViewModel mScopeDAQViewModel;
        private CaptureViewModel mCaptureViewModel;
        private JumpViewModel mJumpViewModel;
        private ZoomViewModel mZoomViewModel;
        private TriggerSetupViewModel mTriggerSetupViewModel;
        /// <summary>
        /// One entry per analog channel. CreateViewModels sets the length from the hardware option,
        /// and the array is empty when there is no hardware or no option value.
        /// </summary>
        private FFTChannelConfigViewModel[] mFFTChannelConfigViewModel;
        private DigitalChannelListViewModel mDigitalChannelListViewModel;
        private AnalogCursorMeasurementsViewModel mAnalogCursorMeasurementsViewModel;
        /// <summary>
        /// Same type as the field above, but registered with signature "B" and its own tag, for the
        /// frequency view.
        /// </summary>
        private AnalogCursorMeasurementsViewModel mFFTAnalogCursorMeasurementsViewModel;
        private SignalViewModel mSignalViewModel;
        private FftViewModel mFftViewModel;
        /// <summary>
        /// Shared by the time-domain cursor views, the signal view, the digital list and the
        /// trigger setup; the FFT group below is shared by the FFT cursor views and the FFT view.
        /// </summary>
        private CursorGroup mCursorGroupViewModel;
        private CursorGroup mFftCursorGroupViewModel;
        private LocalStatusViewModel mLocalStatusViewModel;
        private CursorsDifferenceViewModel[] mCursorDiffViewModel;
        private CursorPositionViewModel[] mCursorPosViewModel;
        private CursorsDifferenceViewModel[] mFFTCursorDiffViewModel;
        private CursorPositionViewModel[] mFFTCursorPosViewModel;
        private SignalParametersViewModel[] mSignalParametersViewModel;
        private SignalParametersViewModel[] mFftParametersViewModel;

        #endregion

        #region Module Construction

        /// <summary>
        /// Passes null as the file name to the other constructor.
        /// </summary>
        public Coordinator( DeviceInfo di, int pgchn)
            : this(di, null, pgchn)
        {
        }

        public Coordinator(DeviceInfo di, string fnm, int pgchn)
            : base(di, fnm, pgchn)
        {
        }

        /// <summary>
        /// Order matters here: both cursor groups are created first because later view models take
        /// them as UsedCursorGroup. The digital channel list is created before the signal view
        /// because the signal view takes it as UsedDigitalChannelsList.
        /// </summary>
        protected override void CreateViewModels()
        {
            // Here we should define the creation of all our view models
        
            mCursorGroupViewModel = RegisterViewModel(new CursorGroup((int)ViewModelTags.vmtCursorGroupViewModel,false){ Signature = "A" });
            mFftCursorGroupViewModel = RegisterViewModel(new CursorGroup((int)ViewModelTags.vmtFftCursorGroupViewModel , true){ Signature = "B" });

            mLocalStatusViewModel = RegisterViewModel(new LocalStatusViewModel((int)ViewModelTags.vmtLocalStatusViewModel));
            
            mCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
            for ( int i = 0; i < CursorDiffControls; i++ )
            {
                // For i = 0 the signature is "A_A" and the ID is 110; for i = 1 it is "A_B" and
                // the ID is 111. The X/Y difference is shown in time units.
                mCursorDiffViewModel[i] = RegisterViewModel(new CursorsDifferenceViewModel((int)ViewModelTags.vmtCursorDiffViewModelA + i,false,CursorType.X, CursorType.Y, CursorUnitType.Time){Signature = string.Format("A_{0}", new string(Convert.ToChar(Convert.ToInt32('A') + i), 1)), UsedCursorGroup = mCursorGroupViewModel });
            }

            mCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
            for (int i = 0; i < CursorPosControls; i++)
            {
                // One X cursor position per index, in time units, with IDs 120 and 121.
                mCursorPosViewModel[i] = RegisterViewModel(new CursorPositionViewModel((int)ViewModelTags.vmtCursorPosViewModelA + i, false, CursorType.X, CursorUnitType.Time) { Signature = string.Format("A_{0}", new string(Convert.ToChar(Convert.ToInt32('A') + i), 1)), UsedCursorGroup = mCursorGroupViewModel });
            }

            mFFTCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
            for (int i = 0; i < CursorDiffControls; i++)
            {
                // This mirrors the time-domain loop, but uses frequency units, the "B_" signature
                // prefix, the FFT cursor group and IDs 130 and 131.
                mFFTCursorDiffViewModel[i] = RegisterViewModel(new CursorsDifferenceViewModel((int)ViewModelTags.vmtFFTCursorDiffViewModelA + i, true, CursorType.X, CursorType.Y, CursorUnitType.Frequency) { Signature = string.Format("B_{0}", new string(Convert.ToChar(Convert.ToInt32('A') + i), 1)), UsedCursorGroup = mFftCursorGroupViewModel });
            }
            
            mFFTCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
            for (int i = 0; i < CursorPosControls; i++)
            {
                // X cursor positions for the FFT group, with signatures "B_A" and "B_B" and IDs
                // 140 and 141.
                mFFTCursorPosViewModel[i] = RegisterViewModel(new CursorPositionViewModel((int)ViewModelTags.vmtFFTCursorPosViewModelA + i, true, CursorType.X, CursorUnitType.Frequency) { Signature = string.Format("B_{0}", new string(Convert.ToChar(Convert.ToInt32('A') + i), 1)), UsedCursorGroup = mFftCursorGroupViewModel });
            }
            mAnalogCursorMeasurementsViewModel = RegisterViewModel(new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtAnalogCursorMeasurementsViewModel) { Signature = "A"});
            mFFTAnalogCursorMeasurementsViewModel = RegisterViewModel(new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtFFTAnalogCursorMeasurementsViewModel) { Signature = "B" });

            mCaptureViewModel = RegisterViewModel(new CaptureViewModel((int)ViewModelTags.vmtCaptureViewModel));
            mJumpViewModel = RegisterViewModel(new JumpViewModel((int)ViewModelTags.vmtJumpViewModel));
            mZoomViewModel = RegisterViewModel(new ZoomViewModel((int)ViewModelTags.vmtZoomViewModel));
            // The zoom view model is also handed to the base class as its Zoomer.
            this.Zoomer = mZoomViewModel;

            // channelCount stays 0 when there is no hardware or the option is null, which leaves
            // the three channel arrays empty and makes every loop over them do nothing. Unboxing
            // with (int) throws InvalidCastException if the option holds any other type.
            int channelCount = 0;
            if (UsedHardware != null)
            {
                object channelCntObj = UsedHardware.GetOption(OptionKey.okAnalogChannelsMaxCount);
                if (channelCntObj != null)
                {
                    channelCount = (int)channelCntObj;
                }
            }
            mFFTChannelConfigViewModel = new FFTChannelConfigViewModel[channelCount];
            mSignalParametersViewModel = new SignalParametersViewModel[channelCount];
            mFftParametersViewModel = new SignalParametersViewModel[channelCount];

            for (int i = 0; i < channelCount; i++)
            {
                // The letter for channel i is 'A'+i. For i = 1 the FFT config gets signature and
                // channel "B" with ID 101, the signal parameters get ID 151, and the FFT
                // parameters get signature "FB" with ID 161.
                mFFTChannelConfigViewModel[i] = RegisterViewModel(new FFTChannelConfigViewModel((int)(ViewModelTags.vmtFFTChannelConfigViewModelA + i)) { Signature = new string(Convert.ToChar(Convert.ToInt32('A') + i), 1), Channel = new string(Convert.ToChar(Convert.ToInt32('A') + i), 1) });
                mSignalParametersViewModel[i] = RegisterViewModel(new SignalParametersViewModel((int)(ViewModelTags.vmtSignalParametersViewModelA + i)) { Signature = new string(Convert.ToChar(Convert.ToInt32('A') + i), 1), Channel = new string(Convert.ToChar(Convert.ToInt32('A') + i), 1)});
                // FFT parameter windows are created with WindowVisibility set to Visible; the
                // signal parameter windows leave it at its default.
                mFftParametersViewModel[i] = RegisterViewModel(new SignalParametersViewModel((int)(ViewModelTags.vmtFftParametersViewModelA + i)) { Signature = "F" + new string(Convert.ToChar(Convert.ToInt32('A') + i), 1), Channel = new string(Convert.ToChar(Convert.ToInt32('A') + i), 1),WindowVisibility= System.Windows.Visibility.Visible });

            }

            // The digital count follows the same rule as the analog count: it is 0 without
            // hardware or without an option value.
            int digitalChannelCount = 0;

            if (UsedHardware != null)
            {
                object channelCntObj = UsedHardware.GetOption(OptionKey.okDigitalChannelsMaxCount);
                if (channelCntObj != null)
                {
                    digitalChannelCount = (int)channelCntObj;
                }
            }


            // actualPGChannelsCount, digitalEnabled and analogEnabled are inherited values. They
            // set the starting channel count and which option groups are enabled.
            mDigitalChannelListViewModel = RegisterViewModel(new DigitalChannelListViewModel((int)ViewModelTags.vmtDigitalChannelListViewModel, digitalChannelCount, actualPGChannelsCount) { LogicOptionsEnabled = digitalEnabled, ScopeOptionsEnabled = analogEnabled, UsedCursorGroup = mCursorGroupViewModel });
            // The signal view starts in mode dmtBasicAx2Dx16Rx1, cast to int. It uses the time
            // cursor group and the digital list created just above.
            mSignalViewModel = RegisterViewModel(new SignalViewModel((int)ViewModelTags.vmtSignalViewModel,(int)DeviceModeType.dmtBasicAx2Dx16Rx1) { Signature = "A", UsedCursorGroup = mCursorGroupViewModel, UsedDigitalChannelsList = mDigitalChannelListViewModel });
            // The FFT view starts with 0 as its second argument and uses the frequency cursor
            // group.
            mFftViewModel = RegisterViewModel(new FftViewModel((int)ViewModelTags.vmtFftViewModel,0) { Signature = "FA", UsedCursorGroup = mFftCursorGroupViewModel });
            mScopeDAQViewModel = RegisterViewModel(new ScopeDAQViewModel((int)ViewModelTags.vmtScopeDAQViewModel));
            // The trigger buffer limit comes from the device info; the enable flags match the ones
            // given to the digital list.
            mTriggerSetupViewModel = RegisterViewModel(new TriggerSetupViewModel((int)ViewModelTags.vmtTriggerSetupViewModel) { BufferMaxSize = UsedDeviceInfo.MaxBufferSize, LogicOptionsEnabled = digitalEnabled, ScopeOptionsEnabled = analogEnabled,UsedCursorGroup=mCursorGroupViewModel } );

        }

        /// <summary>
        /// The main view is resolved from the service locator, not constructed here.
        /// </summary>
        protected override FrameworkElement CreateMainView()
        {
            // Resolve the view for this viewmodel and make it the main view for this module
            return ServiceLocator.Current.GetInstance<Views.ScopeDAQView>();
        }

        #endregion

        #region ViewModelCoordinatorBase overrides

        /// <summary>
        /// Every view model that reads the measure gets it in this order, with ScopeDAQViewModel
        /// last. SignalNewDeviceMode calls this with null, so each InitFromMeasure here is also
        /// reached with a null measure. The loops over the channel arrays do nothing when the
        /// hardware reported no channels.
        /// </summary>
        public override void SignalNewMeasure(Measure msr)
        {

            mDigitalChannelListViewModel.InitFromMeasure(msr);
            mCursorGroupViewModel.InitFromMeasure(msr);
            mFftCursorGroupViewModel.InitFromMeasure(msr);
            mSignalViewModel.InitFromMeasure(msr);
            mFftViewModel.InitFromMeasure(msr);

            for (int c = 0; c < mSignalParametersViewModel.Length; c++)
            {
                mSignalParametersViewModel[c].InitFromMeasure(msr);
            }
            for (int c = 0; c < mFftParametersViewModel.Length; c++)
            {
                mFftParametersViewModel[c].InitFromMeasure(msr);
            }
            
            for (int c = 0; c < mCursorPosViewModel.Length; c++)
            {
                mCursorPosViewModel[c].InitFromMeasure(msr);
            }
            for (int c = 0; c < mFFTCursorPosViewModel.Length; c++)
            {
                mFFTCursorPosViewModel[c].InitFromMeasure(msr);
            }

            for (int c = 0; c < mCursorDiffViewModel.Length; c++)
            {
                mCursorDiffViewModel[c].InitFromMeasure(msr);
            }
            for (int c = 0; c < mFFTCursorDiffViewModel.Length; c++)
            {
                mFFTCursorDiffViewModel[c].InitFromMeasure(msr);
            }

            mScopeDAQViewModel.InitFromMeasure(msr);
        }

        /// <summary>
        /// Both views take the new logger offset first. When logger data is loaded, its viewport is
        /// moved to that offset, and the measure it then returns is sent to all view models. The
        /// base handler runs last.
        /// </summary>
        public override void OnLogViewerLVChanged(int newLV)
        {
            mFftViewModel.LVBeginVal = newLV;
            mSignalViewModel.LVBeginVal = newLV;

            if (UsedLoggerData != null)
            {
                UsedLoggerData.MoveViewPort(newLV);

                Measure m;
                m = UsedLoggerData.GetMeasure();

                SignalNewMeasure(m);
            }

            base.OnLogViewerLVChanged(newLV);
        }



        #region Aktuelisierung von GUI - "D"DeviceMode
        /// <summary>
        /// The mode is stored first, and the views are reset through a null measure before
        /// InitDeviceMode reads the stored mode back.
        /// </summary>
        protected override void SignalNewDeviceMode(DeviceModeType dmt, string dmd, int dmi, bool dei, bool aei)
        {
            // Setzen des eingestellten Modus
            UsedDeviceMode = (int)dmt;

            // Abänderung in Referenz Messung
            SignalNewMeasure(null);

            // Setzen des front- und rückendes in der Ansicht
            mSignalViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
            mFftViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
            mScopeDAQViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);

            // Anzahl der gesetzten Kanäle
            mDigitalChannelListViewModel.NewChannelsCount(actualDigitalChannelsCount, isDigitalChannelsHalfCount, actualPGChannelsCount);

            mTriggerSetupViewModel.DeviceModeSelectedIndex = dmi;
            mTriggerSetupViewModel.LogicOptionsEnabled = dei;
            // PG options are enabled only when digital options are enabled and the mode has PG
            // (for example, dei true but a mode without PG gives false).
            mTriggerSetupViewModel.PGOptionsEnabled = dei && Helpers.HasModePG(dmt);
            mTriggerSetupViewModel.ScopeOptionsEnabled = aei;
            mTriggerSetupViewModel.DeviceHeaderModeDescription = dmd;


            // falls intern im Gerät geadert wird (Koppeln oder Trennen von Modulen oder Kalibrierungs Anweisungen
            mDigitalChannelListViewModel.LogicOptionsEnabled = dei;
            mDigitalChannelListViewModel.ScopeOptionsEnabled = aei;

            // Each FFT channel config takes the analog enable flag and resyncs its trigger, once
            // per channel.
            for (int c = 0; c < mFFTChannelConfigViewModel.Length; c++)
            {
                mFFTChannelConfigViewModel[c].ScopeOptionsEnabled = aei;
                mFFTChannelConfigViewModel[c].ResyncTrigger();
            }
        }

        #endregion

        /// <summary>
        /// Redraws both graphs if needed, then lets the base class run its own periodic work.
        /// </summary>
        protected override void OnPeriodicCheck()
        {
            mSignalViewModel.CheckRenderGraphs();
            mFftViewModel.CheckRenderGraphs();

            base.OnPeriodicCheck();
        }

        /// <summary>
        /// Three outcomes. If capture is running with logging active, all options are disabled and
        /// fftdi decides FFT: true turns FFT off. If capture is running without logging, the logger
        /// is disabled and options and FFT are enabled. If capture is stopped, the logger is
        /// enabled only when the device module is linked, and options and FFT are enabled. logact
        /// matters only while capture is running.
        /// </summary>
        protected override void OnCaptureRunStateChanged(bool iscptrrun, bool logact, bool fftdi)
        {
            if (iscptrrun)
            {
                if (logact)     // === TRUE bedeutet sw im block modus Log, aber physisch ist ein STOP - signalisiert wird dann nur aber nicht passiert
                {
                    this.SetupAllOptions(false);

                    mScopeDAQViewModel.LogFFTDisable = fftdi;
                    mScopeDAQViewModel.IsFftEnabled = !fftdi;
                }
            }
            if (iscptrrun && !logact)
            {
                mTriggerSetupViewModel.IsLoggerEnabled = false;
                this.SetupAllOptions(true);

                mScopeDAQViewModel.LogFFTDisable = false;
                mScopeDAQViewModel.IsFftEnabled = true;
            }
            if (!iscptrrun)
            {
                mTriggerSetupViewModel.IsLoggerEnabled = UsedDeviceInfo.IsDeviceModuleLinked;
                this.SetupAllOptions(true);

                mScopeDAQViewModel.LogFFTDisable = false;
                mScopeDAQViewModel.IsFftEnabled = true;
            }

            base.OnCaptureRunStateChanged(iscptrrun, logact, fftdi);
        }


        /// <summary>
        /// Checks each field for null, so a call before CreateViewModels has filled them does
        /// nothing.
        /// </summary>
        public override void SetupAllOptions(bool enable)
        {
            if (mTriggerSetupViewModel != null)
            {
                mTriggerSetupViewModel.AllOptionsEnabled = enable;
            }
            if (!(mFftViewModel == null))
            {
                mFftViewModel.AllOptionsEnabled = enable;
            }
        }


        #pragma warning disable 1591, 1572, 1573

        /// <summary>
        /// Call if the used logger file has changed.
        /// Performs updates and visualization changes.
        /// </summary>
        protected override void OnUsedLoggerDataChanged(LoggerData uld)
        {
            // A null logger hides the logger view in both graphs; any other value shows it.
            if (uld == null)
            {
                mSignalViewModel.LoggerViewVisibility = System.Windows.Visibility.Collapsed;
                mFftViewModel.LoggerViewVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                mSignalViewModel.LoggerViewVisibility = System.Windows.Visibility.Visible;
                mFftViewModel.LoggerViewVisibility = System.Windows.Visibility.Visible;
            }

            // The logger offset goes back to 0 on every change, including when the logger is
            // removed.
            mSignalViewModel.LVBeginVal = 0;
            mFftViewModel.LVBeginVal = 0;

            base.OnUsedLoggerDataChanged(uld); 
        }

        #region TabPanel Handling


        /// <summary>
        /// Saves the analog data view as bitmap in the given format to the indicated stream.
        /// </summary>
        protected override bool SaveAnalogBitmap(Stream stream, string fmt)
        {
            // The signal view model renders the bitmap; its result is returned as is.
            return mSignalViewModel.SaveAnalogBitmap(stream, fmt);
        }

        /// <summary>
        /// Returns the analog channels to export 
        /// for the currently displayed channel set.
        /// </summary>
        protected override Channel[] GetOrderedAnalogChannelsToWrite()
        {
            // Column choice for export depends on the display set; XY (A = f(B)) needs both
            // channels, and unknown sets export nothing.
            ChannelDisplaySetType cdst = mSignalViewModel.DisplayChannelSet;

            // Only A or B alone yields a single channel. Both, XY, Mixed, Sum and Diff all yield A
            // then B, and an unknown set gives an empty array, not null.
            switch (cdst)
            {
                case ChannelDisplaySetType.Both:
                    return new Channel[2]
                    {Channel.A,Channel.B
                    };

                case ChannelDisplaySetType.A:
                    return new Channel[1] { Channel.A
                    };

                case ChannelDisplaySetType.B:
                    return new Channel[1] { Channel.B
                    };

                case ChannelDisplaySetType.XY:
                    return new Channel[2]
                    {Channel.A,Channel.B
                    };

                case ChannelDisplaySetType.Mixed:
                    return new Channel[2]
                    {Channel.A,Channel.B
                    };

                case ChannelDisplaySetType.Sum:
                    return new Channel[2]
                    {Channel.A,Channel.B
                    };

                case ChannelDisplaySetType.Diff:
                    return new Channel[2]
                    {Channel.A,Channel.B
                    };

                default:
                    return new Channel[0];
            }
        }

        #endregion


        public override void OnTabPanelChanged(int oldpanel, int newpanel)
        {
            // Both views save their settings before the switch, whichever panel is chosen.
            mSignalViewModel.SaveIni();
            mFftViewModel.SaveIni();

            switch (newpanel)
            {
                // On the signal tab, zoom acts on the signal view.
                case ScopeDAQViewModel.SignalTabPanelNumber:
                    this.CurrentZoomPanel = mSignalViewModel;
                    break;

                // On the spectrum tab, zoom acts on the FFT view.
                case ScopeDAQViewModel.FftTabPanelNumber:
                    this.CurrentZoomPanel = mFftViewModel;
                    break;

                // Any panel other than signal or spectrum leaves no zoom target.
                default:
                case ScopeDAQViewModel.OptionsTabPanelNumber:
                    this.CurrentZoomPanel = null;
                    break;
            }

            // The base handler runs after the zoom target has been set.
            base.OnTabPanelChanged(oldpanel, newpanel);
        }



        #pragma warning restore 1591, 1572, 1573
        #endregion
    }
}
