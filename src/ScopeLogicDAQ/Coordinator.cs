/*
 * Builds the view models of a combined scope, logic-analyser and pattern-generator device screen,
 * wires them together, and passes device events on to them. CreateViewModels registers each view
 * model under a numeric tag. It ties the time-domain controls to cursor group "A" and the FFT
 * controls to group "B", and it sizes the per-channel arrays from the channel counts the hardware
 * reports. SignalNewMeasure hands one measure to the view models that use measures. Changes to
 * device mode, capture state, logger data and tabs update enable flags, visibility and the zoom
 * target, then call the base handler. Most handlers use the fields without null checks, so they
 * expect CreateViewModels to have run first.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;

using Infrastructure;
using Infrastructure.Interfaces;
using Infrastructure.Events;
using Infrastructure.Calculations;
using Infrastructure.Base;
using ComponentsWPF.Device.ViewModels;
using ComponentsWPF.ViewModels;
using ScopeLogicDAQ.ViewModels;

namespace ScopeLogicDAQ {
	class Coordinator : ViewModelCoordinatorBase {
		#region "ViewModels tags"
		/// <summary>
		/// Tags passed to each registered view model. Single instances take consecutive values
		/// starting at 0. Each indexed family adds its index to a base value, so the second cursor
		/// position control gets 120 + 1 = 121.
		/// </summary>
		enum ViewModelTags {
			vmtNone,
			vmtScopeLogicDAQViewModel,
			vmtCaptureViewModel,
			vmtJumpViewModel,
			vmtZoomViewModel,
			vmtTriggerSetupViewModel,
			vmtDigitalChannelListViewModel,
			vmtAnalogCursorMeasurementsViewModel,
			vmtPGCursorMeasurementsViewModel,
			vmtFFTAnalogCursorMeasurementsViewModel,
			vmtSignalViewModel,
			vmtPGViewModel,
			vmtFftViewModel,
			vmtCursorGroupViewModel,
			vmtFftCursorGroupViewModel,
			vmtLocalStatusViewModel,
			vmtFFTChannelConfigViewModelA = 100,
			vmtCursorDiffViewModelA = 110,
			vmtCursorPosViewModelA = 120,
			vmtFFTCursorDiffViewModelA = 150,
			vmtFFTCursorPosViewModelA = 160,
			vmtSignalParametersViewModelA = 170,
			vmtFftParametersViewModelA = 180
		}
		#endregion

		#region "Controls count"
		/// <summary>
		/// Number of cursor-difference and cursor-position controls created for each domain, time
		/// and FFT.
		/// </summary>
		const int CursorDiffControls = 2;
		const int CursorPosControls = 2;
		#endregion

		#region "Private Fields"
		ScopeLogicDAQViewModel mScopeLogicDAQViewModel;
		CaptureViewModel mCaptureViewModel;
		JumpViewModel mJumpViewModel;
		ZoomViewModel mZoomViewModel;
		TriggerSetupViewModel mTriggerSetupViewModel;
		/// <summary>
		/// One entry per analog channel. The length is the analog channel count the hardware
		/// reports, or 0 when it reports none.
		/// </summary>
		FFTChannelConfigViewModel[] mFFTChannelConfigViewModel;
		DigitalChannelListViewModel mDigitalChannelListViewModel;
		AnalogCursorMeasurementsViewModel mAnalogCursorMeasurementsViewModel;
		AnalogCursorMeasurementsViewModel mPGCursorMeasurementsViewModel;
		AnalogCursorMeasurementsViewModel mFFTAnalogCursorMeasurementsViewModel;
		SignalViewModel mSignalViewModel;
		PGViewModel mPGViewModel;
		FftViewModel mFftViewModel;
		/// <summary>
		/// Shared cursor groups: "A" serves the signal, trigger, digital and time cursor views, and
		/// "B" serves the FFT views.
		/// </summary>
		CursorGroup mCursorGroupViewModel;
		CursorGroup mFftCursorGroupViewModel;
		LocalStatusViewModel mLocalStatusViewModel;
		CursorsDifferenceViewModel[] mCursorDiffViewModel;
		CursorPositionViewModel[] mCursorPosViewModel;
		CursorsDifferenceViewModel[] mFFTCursorDiffViewModel;
		CursorPositionViewModel[] mFFTCursorPosViewModel;
		SignalParametersViewModel[] mSignalParametersViewModel;
		SignalParametersViewModel[] mFftParametersViewModel;
		#endregion

		#region "Constructors & Destructor"
		/// <summary>
		/// Chains to the full constructor with a null file name.
		/// </summary>
		public Coordinator(DeviceInfo di, int pgchn) : this(di, null, pgchn) { }
		public Coordinator(DeviceInfo di, string fnm, int pgchn)
			: base(di, fnm, pgchn) {
		}
		#endregion

		#region "Overridden methods"
		protected override void CreateViewModels() {
			// The cursor groups are created first because every cursor control below takes one of
			// them as UsedCursorGroup. The boolean is true only for the FFT group.
			mCursorGroupViewModel = RegisterViewModel(new CursorGroup((int)ViewModelTags.vmtCursorGroupViewModel, false) { Signature = "A" });
			mFftCursorGroupViewModel = RegisterViewModel(new CursorGroup((int)ViewModelTags.vmtFftCursorGroupViewModel, true) { Signature = "B" });
			mLocalStatusViewModel = RegisterViewModel(new LocalStatusViewModel((int)ViewModelTags.vmtLocalStatusViewModel));
			mCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
			// The index becomes a letter by adding it to 'A', so i = 0 gives signature "A_A" and i
			// = 1 gives "A_B".
			for (int i = 0; i < CursorDiffControls; i++)
				mCursorDiffViewModel[i] =
					RegisterViewModel(new CursorsDifferenceViewModel(
						(int)ViewModelTags.vmtCursorDiffViewModelA + i, false,
						CursorType.X, CursorType.Y, CursorUnitType.Time) {
						Signature = String.Format("A_{0}", new String(Convert.ToChar(Convert.ToInt32('A') + i), 1)),
						UsedCursorGroup = mCursorGroupViewModel
					});

			// Position controls track only the X cursor, in time units, on group A.
			mCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
			for (int i = 0; i < CursorPosControls; i++)
				mCursorPosViewModel[i] =
					RegisterViewModel(new CursorPositionViewModel(
						(int)ViewModelTags.vmtCursorPosViewModelA + i, false,
						CursorType.X, CursorUnitType.Time) {
						Signature = String.Format("A_{0}", new String(Convert.ToChar(Convert.ToInt32('A') + i), 1)),
						UsedCursorGroup = mCursorGroupViewModel
					});
			// FFT counterparts use frequency units and group B, and their signatures start with
			// "B_" ("B_A", "B_B").
			mFFTCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
			for (int i = 0; i < CursorDiffControls; i++)
				mFFTCursorDiffViewModel[i] =
					RegisterViewModel(new CursorsDifferenceViewModel(
						(int)ViewModelTags.vmtFFTCursorDiffViewModelA + i, true,
						CursorType.X, CursorType.Y, CursorUnitType.Frequency) {
						Signature = String.Format("B_{0}", new String(Convert.ToChar(Convert.ToInt32('A') + i), 1)),
						UsedCursorGroup = mFftCursorGroupViewModel
					});
			mFFTCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
			for (int i = 0; i < CursorPosControls; i++)
				mFFTCursorPosViewModel[i] =
					RegisterViewModel(new CursorPositionViewModel(
						(int)ViewModelTags.vmtFFTCursorPosViewModelA + i, true,
						CursorType.X, CursorUnitType.Frequency) {
						Signature = String.Format("B_{0}", new String(Convert.ToChar(Convert.ToInt32('A') + i), 1)),
						UsedCursorGroup = mFftCursorGroupViewModel
					});
			// These three measurement panels share one type and differ only in tag and signature:
			// "A" for the signal, "P" for the pattern generator and "B" for the FFT.
			mAnalogCursorMeasurementsViewModel = RegisterViewModel(new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtAnalogCursorMeasurementsViewModel) { Signature = "A" });
			mPGCursorMeasurementsViewModel = RegisterViewModel(new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtPGCursorMeasurementsViewModel) { Signature = "P" });
			mFFTAnalogCursorMeasurementsViewModel = RegisterViewModel(new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtFFTAnalogCursorMeasurementsViewModel) { Signature = "B" });
			mCaptureViewModel = RegisterViewModel(new CaptureViewModel((int)ViewModelTags.vmtCaptureViewModel));
			mJumpViewModel = RegisterViewModel(new JumpViewModel((int)ViewModelTags.vmtJumpViewModel));
			mZoomViewModel = RegisterViewModel(new ZoomViewModel((int)ViewModelTags.vmtZoomViewModel));
			// Hands the zoom view model to the base class as its Zoomer.
			Zoomer = mZoomViewModel;

			// The count stays 0 when there is no hardware or the option is missing, which leaves
			// the arrays empty and skips the loop. The unboxing cast requires the option to be a
			// boxed int.
			int chncount = 0;
			if (UsedHardware != null) {
				//==== Channels
				object val = UsedHardware.GetOption(OptionKey.okAnalogChannelsMaxCount);
				if (val != null)
					chncount = (int)val;
			}
			mFFTChannelConfigViewModel = new FFTChannelConfigViewModel[chncount];
			mSignalParametersViewModel = new SignalParametersViewModel[chncount];
			mFftParametersViewModel = new SignalParametersViewModel[chncount];
			// Channel i is named by the letter 'A' + i: channel 0 is "A" and channel 1 is "B". The
			// FFT parameter panels add an "F" prefix, giving "FA", "FB".
			for (int i = 0; i < chncount; i++) {
				mFFTChannelConfigViewModel[i] =
					RegisterViewModel(new FFTChannelConfigViewModel((int)ViewModelTags.vmtFFTChannelConfigViewModelA + i) {
						Signature = new String(Convert.ToChar(Convert.ToInt32('A') + i), 1),
						Channel = new String(Convert.ToChar(Convert.ToInt32('A') + i), 1),
						ScopeOptionsEnabled = analogEnabled
					});
				mSignalParametersViewModel[i] =
					RegisterViewModel(new SignalParametersViewModel((int)ViewModelTags.vmtSignalParametersViewModelA + i) {
						Signature = new String(Convert.ToChar(Convert.ToInt32('A') + i), 1),
						Channel = new String(Convert.ToChar(Convert.ToInt32('A') + i), 1)
					});
				mFftParametersViewModel[i] =
					RegisterViewModel(new SignalParametersViewModel((int)ViewModelTags.vmtFftParametersViewModelA + i) {
						Signature = String.Format("F{0}",Convert.ToChar(Convert.ToInt32('A') + i)),
						Channel = new String(Convert.ToChar(Convert.ToInt32('A') + i), 1),
						WindowVisibility = Visibility.Visible
					});
			}

			// The digital channel count falls back to 0 in the same way as the analog count.
			int digchncount = 0;
			if (UsedHardware != null) {
				object val = UsedHardware.GetOption(OptionKey.okDigitalChannelsMaxCount);
				if (val != null)
					digchncount = (int)val;
			}
			// The digital list is built before the signal and PG views because both take it as
			// UsedDigitalChannelsList.
			mDigitalChannelListViewModel =
				RegisterViewModel(new DigitalChannelListViewModel((int)ViewModelTags.vmtDigitalChannelListViewModel, digchncount, actualPGChannelsCount) {
					LogicOptionsEnabled = digitalEnabled,
					ScopeOptionsEnabled = analogEnabled,
					UsedCursorGroup = mCursorGroupViewModel
				});
			mSignalViewModel = RegisterViewModel(new SignalViewModel((int)ViewModelTags.vmtSignalViewModel, 1) {
				Signature = "A",
				UsedCursorGroup = mCursorGroupViewModel,
				UsedDigitalChannelsList = mDigitalChannelListViewModel
			});
			mPGViewModel = RegisterViewModel(new PGViewModel((int)ViewModelTags.vmtPGViewModel) {
				Signature = "PA",
				UsedDigitalChannelsList = mDigitalChannelListViewModel
			});
			mFftViewModel = RegisterViewModel(new FftViewModel((int)ViewModelTags.vmtFftViewModel, 0) {
				Signature = "FA",
				UsedCursorGroup = mFftCursorGroupViewModel
			});
			mScopeLogicDAQViewModel = RegisterViewModel(new ScopeLogicDAQViewModel((int)ViewModelTags.vmtScopeLogicDAQViewModel));
			// The trigger buffer limit comes from the device's maximum buffer size.
			mTriggerSetupViewModel = RegisterViewModel(new TriggerSetupViewModel((int)ViewModelTags.vmtTriggerSetupViewModel) {
				BufferMaxSize = UsedDeviceInfo.MaxBufferSize,
				LogicOptionsEnabled = digitalEnabled,
				ScopeOptionsEnabled = analogEnabled,
				UsedCursorGroup = mCursorGroupViewModel
			});
		}

		protected override FrameworkElement CreateMainView() {
			return ServiceLocator.Current.GetInstance<ScopeLogicDAQ.Views.ScopeLogicDAQView>();
		}

		/// <summary>
		/// Pushes a measure through the measure-aware view models in a fixed order. The digital
		/// list and the cursor groups come first, then the graphs, parameter panels and cursor
		/// controls, and the main view model last. SignalNewDeviceMode passes null here to reset
		/// them.
		/// </summary>
		public override void SignalNewMeasure(Measure msr) {
			mDigitalChannelListViewModel.InitFromMeasure(msr);
			mCursorGroupViewModel.InitFromMeasure(msr);
			mFftCursorGroupViewModel.InitFromMeasure(msr);
			mSignalViewModel.InitFromMeasure(msr);
			mFftViewModel.InitFromMeasure(msr);
			for (int i = 0; i < mSignalParametersViewModel.Length; i++)
				mSignalParametersViewModel[i].InitFromMeasure(msr);
			for (int i = 0; i < mFftParametersViewModel.Length; i++)
				mFftParametersViewModel[i].InitFromMeasure(msr);
			for (int i = 0; i < mCursorPosViewModel.Length; i++)
				mCursorPosViewModel[i].InitFromMeasure(msr);
			for (int i = 0; i < mFFTCursorPosViewModel.Length; i++)
				mFFTCursorPosViewModel[i].InitFromMeasure(msr);
			for (int i = 0; i < mCursorDiffViewModel.Length; i++)
				mCursorDiffViewModel[i].InitFromMeasure(msr);
			for (int i = 0; i < mFFTCursorDiffViewModel.Length; i++)
				mFFTCursorDiffViewModel[i].InitFromMeasure(msr);
			mScopeLogicDAQViewModel.InitFromMeasure(msr);
		}

		/// <summary>
		/// When the logger viewer moves, both graphs record the new start, and the logger viewport
		/// is shifted. The measure at that position is then redistributed through SignalNewMeasure.
		/// </summary>
		public override void OnLogViewerLVChanged(int newLV) {
			mFftViewModel.LVBeginVal = newLV;
			mSignalViewModel.LVBeginVal = newLV;
			if (UsedLoggerData != null) {
				UsedLoggerData.MoveViewPort(newLV);
				Measure uMeasure = UsedLoggerData.GetMeasure();
				SignalNewMeasure(uMeasure);
			}
			base.OnLogViewerLVChanged(newLV);
		}

		/// <summary>
		/// Stores the new mode and clears every view with a null measure before re-initialising the
		/// graphs for that mode. It then updates the digital channel counts and enable flags: dei
		/// enables digital options and aei enables analog ones. PG options need both dei and a mode
		/// that includes the pattern generator.
		/// </summary>
		protected override void SignalNewDeviceMode(DeviceModeType dmt, string dmd, int dmi, bool dei, bool aei) {
			UsedDeviceMode = (int)dmt;
			SignalNewMeasure(null);
			mSignalViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
			mPGViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
			mFftViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
			mScopeLogicDAQViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
			mDigitalChannelListViewModel.NewChannelsCount(actualDigitalChannelsCount, isDigitalChannelsHalfCount, actualPGChannelsCount);
			mTriggerSetupViewModel.DeviceModeSelectedIndex = dmi;
			mTriggerSetupViewModel.LogicOptionsEnabled = dei;
			mTriggerSetupViewModel.PGOptionsEnabled = dei && Helpers.HasModePG(dmt);
			mTriggerSetupViewModel.ScopeOptionsEnabled = aei;
			mTriggerSetupViewModel.DeviceHeaderModeDescription = dmd;
			mDigitalChannelListViewModel.LogicOptionsEnabled = dei;
			mDigitalChannelListViewModel.ScopeOptionsEnabled = aei;
			// Each FFT channel panel follows the analog flag and resyncs its trigger.
			for (int i = 0; i < mFFTChannelConfigViewModel.Length; i++) {
				mFFTChannelConfigViewModel[i].ScopeOptionsEnabled = aei;
				mFFTChannelConfigViewModel[i].ResyncTrigger();
			}
		}

		/// <summary>
		/// On each periodic tick, the time and FFT graphs first check whether they need to
		/// re-render.
		/// </summary>
		protected override void OnPeriodicCheck() {
			mSignalViewModel.CheckRenderGraphs();
			mFftViewModel.CheckRenderGraphs();
			base.OnPeriodicCheck();
		}

		/// <summary>
		/// Handles three cases. Running with logging on disables all options, and the FFT follows
		/// fftdi. Running with logging off turns the logger off and enables everything. When
		/// stopped, the logger is available only if the device module is linked. The first two
		/// cases exclude each other because the second requires logging off.
		/// </summary>
		protected override void OnCaptureRunStateChanged(Boolean iscptrrun, Boolean logact, Boolean fftdi) {
			if (iscptrrun) {
				if (logact) {
					//- When you can switch on logging while there is a run or a single
					//- disable everything in scope options as well
					SetupAllOptions(false);
					mScopeLogicDAQViewModel.LogFFTDisable = fftdi;
					mScopeLogicDAQViewModel.IsFftEnabled = !fftdi;
				}
			}
			if (iscptrrun && !logact) {
				//- When you switch logging off, while there is still a run or a single
				//- in your way, enable everything in scope options as well
				mTriggerSetupViewModel.IsLoggerEnabled = false;
				SetupAllOptions(true);
				mScopeLogicDAQViewModel.LogFFTDisable = false;
				mScopeLogicDAQViewModel.IsFftEnabled = true;
			}
			if (!iscptrrun) {
				//- When you stop or you just load up the measurement
				//- enable everything in trigger options
				mTriggerSetupViewModel.IsLoggerEnabled = UsedDeviceInfo.IsDeviceModuleLinked;
				SetupAllOptions(true);
				mScopeLogicDAQViewModel.LogFFTDisable = false;
				mScopeLogicDAQViewModel.IsFftEnabled = true;
			}
			base.OnCaptureRunStateChanged(iscptrrun, logact, fftdi);
		}

		/// <summary>
		/// The null checks let this be called before CreateViewModels has created these view
		/// models.
		/// </summary>
		public override void SetupAllOptions(Boolean enable) {
			if (mTriggerSetupViewModel != null) {
				mTriggerSetupViewModel.AllOptionsEnabled = enable;
			}
			if (mFftViewModel != null) {
				mFftViewModel.AllOptionsEnabled = enable;
			}
		}

		/// <summary>
		/// The logger bar on both graphs is visible only while logger data exists, and both start
		/// positions reset to 0 on every change.
		/// </summary>
		protected override void OnUsedLoggerDataChanged(LoggerData uld) {
			if (uld == null) {
				mSignalViewModel.LoggerViewVisibility = Visibility.Collapsed;
				mFftViewModel.LoggerViewVisibility = Visibility.Collapsed;
			} else {
				mSignalViewModel.LoggerViewVisibility = Visibility.Visible;
				mFftViewModel.LoggerViewVisibility = Visibility.Visible;
			}
			mSignalViewModel.LVBeginVal = 0;
			mFftViewModel.LVBeginVal = 0;
			base.OnUsedLoggerDataChanged(uld);
		}

		protected override bool SaveAnalogBitmap(System.IO.Stream stream, string fmt) {
			return mSignalViewModel.SaveAnalogBitmap(stream, fmt);
		}

		/// <summary>
		/// A digital CSV is written only when the current measure has digital samples.
		/// </summary>
		protected override bool ShallWriteDigitalCsv() {
			return UsedMeasure.DigitalBuffer.Count > 0;
		}

		/// <summary>
		/// Splits the active digital channels in two. Plain channels become a name and a bit mask 1
		/// &lt;&lt; PinID, so pin 3 gives 8. Channels with an interpreter are written first through
		/// WriteInterpreters, but only when at least one exists.
		/// </summary>
		protected override void WriteDigitalCsv(string fName, string sep) {
			var digList = from dcVm in mSignalViewModel.UsedDigitalChannelsList.ActiveDigitalChannelList
						  where dcVm.Interpreter == null
						  select new Tuple<string, int>(dcVm.DigitalChannelName, 1 << dcVm.PinID);
			var intprList = from dcVm in mSignalViewModel.UsedDigitalChannelsList.ActiveDigitalChannelList
							where dcVm.Interpreter != null
							select dcVm.Interpreter;
			if (intprList.Count() > 0) {
				Helpers.WriteInterpreters(fName, sep, intprList, UsedMeasure);
			}
			Helpers.WriteDigitalCsv(fName, sep, UsedMeasure, digList);
		}

		/// <summary>
		/// The analog channels written depend on the display set. Both, Sum, Diff and XY need A and
		/// B, a single-channel set gives only that channel, and None or an unknown value gives an
		/// empty array.
		/// </summary>
		protected override Channel[] GetOrderedAnalogChannelsToWrite() {
			ChannelDisplaySetType disptype = mSignalViewModel.DisplayChannelSet;
			switch (disptype) {
				case ChannelDisplaySetType.Both:
				case ChannelDisplaySetType.Sum:
				case ChannelDisplaySetType.Diff:
				case ChannelDisplaySetType.XY:
					return new Channel[] {Channel.A, Channel.B };
				case ChannelDisplaySetType.A:
					return new Channel[] { Channel.A };
				case ChannelDisplaySetType.B:
					return new Channel[] { Channel.B };
				default:
				case ChannelDisplaySetType.None:
					return new Channel[0];
			}
		}

		/// <summary>
		/// Saves the settings of the three graphs before switching, then sets the zoom target for
		/// the new tab; the Options tab and unknown tabs get none. If the signal or PG tab is
		/// chosen before its digital scroll viewer exists, a scroll-bar refresh is published after
		/// the base handler runs.
		/// </summary>
		public override void OnTabPanelChanged(int oldpanel, int newpanel) {
			bool refrscrlbars = false;

			mSignalViewModel.SaveIni();
			mPGViewModel.SaveIni();
			mFftViewModel.SaveIni();

			switch (newpanel) {
				case ScopeLogicDAQViewModel.SignalTabPanelNumber:
					CurrentZoomPanel = mSignalViewModel;
					if (mSignalViewModel.DigitalScrollViewer == null)
						refrscrlbars = true;
					break;
				case ScopeLogicDAQViewModel.PGTabPanelNumber:
					CurrentZoomPanel = mPGViewModel;
					if (mPGViewModel.DigitalScrollViewer == null)
						refrscrlbars = true;
					break;
				case ScopeLogicDAQViewModel.FftTabPanelNumber:
					CurrentZoomPanel = mFftViewModel;
					break;
				case ScopeLogicDAQViewModel.OptionsTabPanelNumber:
					CurrentZoomPanel = null;
					break;
				default:
					CurrentZoomPanel = null;
					break;
			}
			base.OnTabPanelChanged(oldpanel, newpanel);
			if (refrscrlbars)
				LocalEventAggregator.GetEvent<RefreshScrollBars>().Publish(null);
		}

		/// <summary>
		/// Only the string "Loaded" triggers a scroll-bar refresh here, and only when either
		/// digital scroll viewer is still missing. Every argument is then passed to the base class.
		/// </summary>
		public override void GeneralNotification(object sender, object arg) {
			string larg = arg as string;
			if (larg != null) {
				switch (larg) {
					case "Loaded":
						// After everything is loaded, refresh the scroll bars if a digital scroll viewer is still missing
						if ((mSignalViewModel.DigitalScrollViewer == null) ||
							(mPGViewModel.DigitalScrollViewer == null)) {
							LocalEventAggregator.GetEvent<RefreshScrollBars>().Publish(null);
						}
						break;
					default:
						break;
				}
			}
			base.GeneralNotification(sender, arg);
		}
		#endregion
	}
}
