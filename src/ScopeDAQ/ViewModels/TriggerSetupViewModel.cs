/*
 * Backs a trigger and acquisition setup view: it loads option lists from the coordinator, exposes
 * selected indices and values as notifying properties, and pushes each change into the option
 * store through SetOption. Several setters cascade: device mode narrows the sampling-rate list,
 * and buffer size narrows the FFT-length list and recomputes the pre-trigger count. These feed the
 * acquisition-time text and the T cursor position published on the local event aggregator. Changes
 * other view models must mirror are announced with RequestOptionsSync and applied here in
 * OnOptionsSyncRequired, while delays and frequencies travel in normalized form over
 * PropertyChangeRequest. ReadOptions and WriteOptions map the same keys both ways.
 */
using System;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using Infrastructure.Calculations;
using CommonServiceLocator;

namespace ScopeDAQ.ViewModels
{
	/// <summary>
	/// Coordinator comes from ViewModelBase; the constructor, BufferSize and OnOptionsSyncRequired
	/// test it for null, and the remaining members use it as set.
	/// </summary>
	public class TriggerSetupViewModel : ViewModelBase
	{
		/// <summary>
		/// True only while OnPropertyChangeRequest applies an incoming value; the delay and
		/// frequency setters check it so a value received from PropertyChangeRequest is not
		/// published back on the same event.
		/// </summary>
		bool PropertyChangeRequestActive;

		#region Option Lists
		/// <summary>
		/// Filled from the coordinator in the constructor; afterwards only their WorkMode changes,
		/// driven by device mode and buffer size, while the list objects stay the same.
		/// </summary>
		private Infrastructure.OptionList _devicemodelist;
		private Infrastructure.OptionList _samplingratelist;
		private Infrastructure.OptionList _fftbuflengthlist;
		private Infrastructure.OptionList _interlevelconditionlist;
		private Infrastructure.OptionList _digitalinputtresholdlist;
		private Infrastructure.OptionList _noiserejectionlist;
		private Infrastructure.OptionList _pinauxlist;
		private Infrastructure.OptionList _pgresolutionlist;
		private Infrastructure.OptionList _digitaloutputtresholdlist;
		private Infrastructure.OptionList _timeunitslist;
		private Infrastructure.OptionList _frequencyunitslist;
		#endregion Option Lists

		#region Option Indices
		/// <summary>
		/// Each index points into the matching list above; CalcAcquisitionTime treats a negative
		/// sampling-rate or device-mode index as no selection and shows "?".
		/// </summary>
		private int _devicemodeselectedindex;
		private int _samplingrateselectedindex;
		private int _fftbuflengthselectedindex;
		private int _interlevelconditionselectedindex;
		private int _digitalinputtresholdselectedindex;
		private int _noiserejectionselectedindex;
		private int _pinauxselectedindex;
		private int _pgresolutionselectedindex;
		private int _digitaloutputtresholdselectedindex;
		/// <summary>
		/// These four unit indices pick entries in TimeUnitsList or FrequencyUnitsList and fix the
		/// unit in which the matching delay or frequency field is held.
		/// </summary>
		private int _interleveldelaytimeunitselectedindex;
		private int _triggerdelaytimeunitselectedindex;
		private int _generatorinputfrequencyUnitSelectedIndex;
		private int _generatoroutputfrequencyUnitSelectedIndex;
		#endregion Option Indices

		#region Trigger Scope Option Properties
		private string _deviceheadermodedescription;
		/// <summary>
		/// _gm0 starts true, so GeneralMode reads 0 before any options are loaded; the GeneralMode
		/// setter keeps the three flags as a one-hot choice.
		/// </summary>
		private bool _gm0=true;
		private bool _gm1;
		private bool _gm2;
		private int _buffermaxsize;

		private string _acquisitionTime;
		/// <summary>
		/// Buffer size in samples, at least 4096 once set through BufferSize; _prepostpercent is
		/// the pre-trigger share in percent and _prepost the derived even pre-trigger sample count.
		/// </summary>
		private int _buffersize;
		private int _prepostpercent;
		private int _prepost;
		#endregion Trigger Scope Option Properties

		#region Window Options
		private bool _scopeoptionsenabled;
		private bool _logicoptionsenabled;
		private bool _pgoptionsenabled;
		private bool _alloptionsenabled;
		private bool _logstoponerror;
		private bool _logfftdisable;
		#endregion Window Options

		#region Trigger Logger Options
		private bool _IsLogger;
		private bool _isloggerenabled;
		private int _logmaxtime;
		private int _logmaxfilelen;
		private int _logrefreshgap;
		private string _logfilename;
		#endregion Trigger Logger Options

		#region Trigger Beep Options
		private bool _beepontrigger;
		#endregion Trigger Beep Options

		#region Digital Port Options
		/// <summary>
		/// Delays are kept in the unit chosen by their unit index; the normalized form sent to the
		/// options is computed from value and unit whenever either changes.
		/// </summary>
		private double _interleveldelay;
		private double _triggerdelay;
		#endregion Digital Port Options

		#region Frequency Generator Options
		private int _generatoredge;
		/// <summary>
		/// Frequencies are likewise kept in their selected unit and normalized only when sent to
		/// the options or published.
		/// </summary>
		private double _generatorinputfrequency;
		private double _generatoroutputfrequency;
		#endregion Frequency Generator Options

		#region Pattern Generator Options
		private int _pgsequencelength;
		private bool _pgautolength;
		#endregion Pattern Generator Options

		#region Arena Options
		private string _arenafilename;
		#endregion Arena Options

		/// <summary>
		/// If Coordinator is null after the base constructor, nothing below runs, the lists stay
		/// null and no events are subscribed.
		/// </summary>
		public TriggerSetupViewModel( Int32 tg ) : base( tg )
		{
			if (Coordinator != null)
			{
				DeviceModeList = Coordinator.GetOptionList( OptionListKey.olkDeviceMode, null, true);
				SamplingRateList = Coordinator.GetOptionList( OptionListKey.olkSamplingRates, null, true);
				FftBufLengthList = Coordinator.GetOptionList( OptionListKey.olkFftBufLengths, null, true);
				InterLevelConditionList = Coordinator.GetOptionList( OptionListKey.olkInterLevelCondition, null, false);
				DigitalInputTresholdList = Coordinator.GetOptionList( OptionListKey.olkDigitalInputTreshold, null, false);
				NoiseRejectionList = Coordinator.GetOptionList( OptionListKey.olkNoiseRejection, null, false);
				PinAuxList = Coordinator.GetOptionList( OptionListKey.olkPinAuxConnection, null, false);
				PGResolutionList = Coordinator.GetOptionList( OptionListKey.olkPGResolution, null, false);
				DigitalOutputTresholdList = Coordinator.GetOptionList( OptionListKey.olkDigitalOutputTreshold, null, false);

				TimeUnitsList = Coordinator.GetOptionList( OptionListKey.olkTimeUnits, null, false);
				FrequencyUnitsList = Coordinator.GetOptionList( OptionListKey.olkFrequencyUnits, null, false);

				// Subscribing with keepSubscriberReferenceAlive set to true makes the aggregator
				// hold strong references, so DeregisterComponents must unsubscribe these three
				// handlers or this view model stays reachable.
				Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Subscribe( OnPropertyChangeRequest, true);
				Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Subscribe( OnArenaFileChanged, true );
				Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe( OnOptionsSyncRequired, true );

				// Check Options
				DeviceModeList.WorkMode = Coordinator.UsedHardware.GetOptionListWorkMode( OptionListKey.olkDeviceMode, new System.Tuple<string>(Coordinator.UsedDeviceInfo.OptionsText));
				// The device mode list is narrowed by a work mode derived from the device's
				// options text, then the current index goes through CheckSelected; if that changes
				// it, the setter recomputes acquisition time, stores the option and re-runs the
				// sampling-rate dependency.
				DeviceModeSelectedIndex = DeviceModeList.CheckSelected( DeviceModeSelectedIndex );
				
				// IsLoggerEnabled mirrors device presence here; SetupDependencies refreshes it on
				// every full setup and clears the logger settings when no device is present.
				IsLoggerEnabled = Coordinator.UsedDeviceInfo.IsDevicePresent;
				AllOptionsEnabled = true;
			}
		}

		/// <summary>
		/// Removes the three constructor subscriptions before the base clean-up, using the same
		/// delegates they were subscribed with.
		/// </summary>
		public override void DeregisterComponents()
		{
			Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Unsubscribe( OnPropertyChangeRequest);
			Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Unsubscribe( OnArenaFileChanged );
			Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe( OnOptionsSyncRequired );

			base.DeregisterComponents();
		}

		#region Public Properties

		/// <summary>
		/// Carried in every T cursor message from SetupCursorT; it holds whatever the owner assigns
		/// and is null until then.
		/// </summary>
		public Infrastructure.Calculations.CursorGroup UsedCursorGroup { get; set; }

		/// <summary>
		/// List setters are private and raise change notification so bindings pick up the lists
		/// assigned in the constructor.
		/// </summary>
		public Infrastructure.OptionList DeviceModeList
		{ 
			get { return _devicemodelist; }
			private set { _devicemodelist = value; RaisePropertyChanged( "DeviceModeList"); }
		}
		public Infrastructure.OptionList SamplingRateList
		{ 
			get { return _samplingratelist; }
			private set { _samplingratelist = value; RaisePropertyChanged( "SamplingRateList");}
		}
		public Infrastructure.OptionList FftBufLengthList
		{ 
			get { return _fftbuflengthlist; }
			private set { _fftbuflengthlist = value; RaisePropertyChanged( "FftBufLengthList");}
		}
		public Infrastructure.OptionList InterLevelConditionList
		{ 
			get { return _interlevelconditionlist; }
			private set { _interlevelconditionlist = value; RaisePropertyChanged( "InterLevelConditionList");}
		}
		public Infrastructure.OptionList DigitalInputTresholdList
		{ 
			get { return _digitalinputtresholdlist; }
			private set { _digitalinputtresholdlist = value; RaisePropertyChanged( "DigitalInputTresholdList");}
		}
		public Infrastructure.OptionList NoiseRejectionList
		{ 
			get { return _noiserejectionlist; }
			private set { _noiserejectionlist = value; RaisePropertyChanged( "NoiseRejectionList");}
		}
		public Infrastructure.OptionList PinAuxList
		{ 
			get { return _pinauxlist; }
			private set { _pinauxlist = value; RaisePropertyChanged( "PinAuxList");}
		}
		public Infrastructure.OptionList PGResolutionList
		{ 
			get { return _pgresolutionlist; }
			private set { _pgresolutionlist = value; RaisePropertyChanged( "PGResolutionList");}
		}
		public Infrastructure.OptionList DigitalOutputTresholdList
		{ 
			get { return _digitaloutputtresholdlist; }
			private set { _digitaloutputtresholdlist = value; RaisePropertyChanged( "DigitalOutputTresholdList");}
		}

		public Infrastructure.OptionList TimeUnitsList
		{ 
			get { return _timeunitslist; }
			private set { _timeunitslist = value; RaisePropertyChanged( "TimeUnitsList");}
		}
		public Infrastructure.OptionList FrequencyUnitsList
		{ 
			get { return _frequencyunitslist; }
			private set { _frequencyunitslist = value; RaisePropertyChanged( "FrequencyUnitsList");}
		}

		/// <summary>
		/// Acquisition time is recalculated with the new mode before SetupDependencies narrows the
		/// sampling-rate list, which may move SamplingRateSelectedIndex and trigger a second
		/// recalculation.
		/// </summary>
		public int DeviceModeSelectedIndex
		{ 
			get { return _devicemodeselectedindex; }
			set
			{
				if (! Object.Equals( _devicemodeselectedindex, value))
				{
					_devicemodeselectedindex = value;
					RaisePropertyChanged( "DeviceModeSelectedIndex");
					CalcAcquisitionTime();
					SetOption( "DeviceMode", DeviceModeSelectedIndex);

					SetupDependencies( "DeviceModeSelectedIndex");
				}
			}
		}
		/// <summary>
		/// AUXInputEnabled and AUXOutputEnabled are raised here because both are computed from this
		/// index. The clock is stored under "SamplingClock" and announced with the tag that
		/// OnOptionsSyncRequired in other instances maps back to that key.
		/// </summary>
		public int SamplingRateSelectedIndex
		{ 
			get { return _samplingrateselectedindex; }
			set
			{
				if (! Object.Equals( _samplingrateselectedindex, value))
				{
					_samplingrateselectedindex = value;
					RaisePropertyChanged( new string[] { "SamplingRateSelectedIndex", "AUXInputEnabled", "AUXOutputEnabled"});
					CalcAcquisitionTime();

					SetOption( "SamplingClock", SamplingRateSelectedIndex);
					RequestOptionsSync( "SamplingRateSelectedIndex" );
				}
			}
		}
		/// <summary>
		/// Besides user changes, BufferSize can move this index down through CheckSelectedDown;
		/// either way the value is stored under "FftBufferSize" and announced to other view models.
		/// </summary>
		public int FftBufLengthSelectedIndex
		{ 
			get { return _fftbuflengthselectedindex; }
			set
			{
				if (! Object.Equals( _fftbuflengthselectedindex, value))
				{
					_fftbuflengthselectedindex = value;
					RaisePropertyChanged( "FftBufLengthSelectedIndex");

					SetOption( "FftBufferSize", FftBufLengthSelectedIndex);
					RequestOptionsSync( "FftBufLengthSelectedIndex" );
				}
			}
		}
		public int InterLevelConditionSelectedIndex
		{ 
			get { return _interlevelconditionselectedindex; }
			set
			{
				if (! Object.Equals( _interlevelconditionselectedindex, value))
				{
					_interlevelconditionselectedindex = value;
					RaisePropertyChanged( "InterLevelConditionSelectedIndex");

					SetOption( "InterlevelCondition", InterLevelConditionSelectedIndex);
				}
			}
		}
		public int DigitalInputTresholdSelectedIndex
		{ 
			get { return _digitalinputtresholdselectedindex; }
			set
			{
				if (! Object.Equals( _digitalinputtresholdselectedindex, value))
				{
					_digitalinputtresholdselectedindex = value;
					RaisePropertyChanged( "DigitalInputTresholdSelectedIndex");

					SetOption( "DigitalInputTreshold", DigitalInputTresholdSelectedIndex);
				}
			}
		}
		public int NoiseRejectionSelectedIndex
		{ 
			get { return _noiserejectionselectedindex; }
			set
			{
				if (! Object.Equals( _noiserejectionselectedindex, value))
				{
					_noiserejectionselectedindex = value;
					RaisePropertyChanged( "NoiseRejectionSelectedIndex");

					SetOption( "NoiseRejection", NoiseRejectionSelectedIndex);
				}
			}
		}
		public int PinAuxSelectedIndex
		{ 
			get { return _pinauxselectedindex; }
			set
			{
				if (! Object.Equals( _pinauxselectedindex, value))
				{
					_pinauxselectedindex = value;
					RaisePropertyChanged( "PinAuxSelectedIndex");

					SetOption( "PinAux", PinAuxSelectedIndex);
				}
			}
		}
		public int PGResolutionSelectedIndex
		{ 
			get { return _pgresolutionselectedindex; }
			set
			{
				if (! Object.Equals( _pgresolutionselectedindex, value))
				{
					_pgresolutionselectedindex = value;
					RaisePropertyChanged( "PGResolutionSelectedIndex");

					SetOption( "PGResolution", PGResolutionSelectedIndex);
				}
			}
		}
		public int DigitalOutputTresholdSelectedIndex
		{ 
			get { return _digitaloutputtresholdselectedindex; }
			set
			{
				if (! Object.Equals( _digitaloutputtresholdselectedindex, value))
				{
					_digitaloutputtresholdselectedindex = value;
					RaisePropertyChanged( "DigitalOutputTresholdSelectedIndex");

					SetOption( "DigitalOutputTreshold", DigitalOutputTresholdSelectedIndex);
				}
			}
		}

		/// <summary>
		/// Changing the unit keeps the number in InterLevelDelay and reinterprets it in the new
		/// unit; unlike the value setter this uses NormalizedTime rather than LimitedNormalizedTime
		/// and publishes no PropertyChangeRequest.
		/// </summary>
		public int InterLevelDelayTimeUnitSelectedIndex
		{ 
			get { return _interleveldelaytimeunitselectedindex; }
			set
			{
				if (! Object.Equals( _interleveldelaytimeunitselectedindex, value))
				{
					_interleveldelaytimeunitselectedindex = value;
					RaisePropertyChanged( "InterLevelDelayTimeUnitSelectedIndex");

					SetOption( "InterlevelDelayValue", Infrastructure.Helpers.NormalizedTime(InterLevelDelay, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList));
				}
			}
		}
		public int TriggerDelayTimeUnitSelectedIndex
		{ 
			get { return _triggerdelaytimeunitselectedindex; }
			set
			{
				if (! Object.Equals( _triggerdelaytimeunitselectedindex, value))
				{
					_triggerdelaytimeunitselectedindex = value;
					RaisePropertyChanged( "TriggerDelayTimeUnitSelectedIndex");

					SetOption( "TriggerDelayValue", Infrastructure.Helpers.NormalizedTime(TriggerDelay, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList));
				}
			}
		}

		/// <summary>
		/// The normalized frequency is truncated to int before storing, so a normalized 1500.7 is
		/// stored as 1500.
		/// </summary>
		public int GeneratorInputFrequencyUnitSelectedIndex
		{ 
			get { return _generatorinputfrequencyUnitSelectedIndex; }
			set
			{
				if (! Object.Equals( _generatorinputfrequencyUnitSelectedIndex, value))
				{
					_generatorinputfrequencyUnitSelectedIndex = value;
					RaisePropertyChanged( "GeneratorInputFrequencyUnitSelectedIndex");

					double d = Infrastructure.Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
					int v = (int) d;
					SetOption( "GIFValue", v);
				}
			}
		}
		public int GeneratorOutputFrequencyUnitSelectedIndex
		{ 
			get { return _generatoroutputfrequencyUnitSelectedIndex; }
			set
			{
				if (! Object.Equals( _generatoroutputfrequencyUnitSelectedIndex, value))
				{
					_generatoroutputfrequencyUnitSelectedIndex = value;
					RaisePropertyChanged( "GeneratorOutputFrequencyUnitSelectedIndex");

					double d = Infrastructure.Helpers.NormalizedFrequency(GeneratorOutputFrequency, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList);
					SetOption( "GOFValue", (int) d);
				}
			}
		}

		public string DeviceHeaderModeDescription
		{
			get { return _deviceheadermodedescription; }
			set
			{
				if (_deviceheadermodedescription != value)
				{
					_deviceheadermodedescription = value;
					RaisePropertyChanged( "DeviceHeaderModeDescription");
				}
			}
		}
		/// <summary>
		/// Computed text with no backing field; BufferSize raises its change notification.
		/// </summary>
		public string BufferDeviceHeader
		{ get { return  string.Format( "{0}: {1}", Strings.TabOptionsTxtBufferSize, BufferSize); } }
		/// <summary>
		/// Shows the pre-trigger percentage and its complement: PrePostPercent 30 gives 30% pre and
		/// 70% post. PrePostPercent raises its notification.
		/// </summary>
		public string BufferPrePostHeader
		{ get { return  string.Format( "{0} {1}%  | {2} {3}%", "Pre: ", PrePostPercent, " Post: ", 100 - PrePostPercent); } }



		// hardcoded options
		public int GeneralMode
		{
			// Flags are read in priority order GM0, then GM1; with neither set the result is 2
			// even if GM2 is also false.
			get 
			{
				if (GM0)
				{
					return 0;
				}
				if (GM1)
				{
					return 1;
				}
				return 2;
			}
			set 
			{
				// The other flags are turned off, then the flag for the new mode on.
				if (GeneralMode != value)
				{
					// Any value other than 0 or 1 selects GM2, so 7 ends with GM2 set and
					// GeneralMode reading 2. Each flag that actually flips requests a sync, so
					// switching from 0 to 1 sends the tag twice: when GM0 clears and when GM1
					// sets.
					if (value == 0)
					{
						GM1 = GM2 = false;
						GM0 = true;
					}
					else if (value == 1)
					{
						GM0 = GM2 = false;
						GM1 = true;
					}
					else
					{
						GM0 = GM1 = false;
						GM2 = true;
					}
				}
			}
		}

		/// <summary>
		/// Only turning a flag on writes "GeneralMode"; turning it off just notifies and requests a
		/// sync, so the stored mode is the one last switched on.
		/// </summary>
		public bool GM0
		{
			get 
			{
				return _gm0;
			}
			set 
			{
				if (_gm0 != value)
				{
					_gm0 = value;
					RaisePropertyChanged( "GM0");
					if (_gm0)
					{
						SetOption( "GeneralMode", 0);
					}
					RequestOptionsSync( "CaptureModeSelectedIndex" );
				}
			}
		}

		public bool GM1
		{
			get 
			{
				return _gm1;
			}
			set 
			{
				if (_gm1 != value)
				{
					_gm1 = value;
					RaisePropertyChanged( "GM1");
					if (_gm1)
					{
						SetOption( "GeneralMode", 1);
					}
					RequestOptionsSync( "CaptureModeSelectedIndex" );
				}
			}
		}

		public bool GM2
		{
			get 
			{
				return _gm2;
			}
			set 
			{
				if (_gm2 != value)
				{
					_gm2 = value;
					RaisePropertyChanged( "GM2");
					if (_gm2)
					{
						SetOption( "GeneralMode", 2);
					}
					RequestOptionsSync( "CaptureModeSelectedIndex" );
				}
			}
		}

		public int BufferMaxSize
		{
			get 
			{
				return _buffermaxsize;
			}
			set 
			{
				if (_buffermaxsize != value)
				{
					_buffermaxsize = value;
					RaisePropertyChanged( "BufferMaxSize");
				}
			}
		}

		public string AcquisitionTime
		{
			get { return _acquisitionTime; }
			set
			{
				if (_acquisitionTime != value)
				{
					_acquisitionTime = value;
					RaisePropertyChanged( "AcquisitionTime");
				}
			}
		}
		public int BufferSize
		{
			get 
			{
				return _buffersize;
			}
			set 
			{
				if (_buffersize != value)
				{
					_buffersize = value;
					// The 4096 floor is applied after the change check, so a request of 1000
					// stores 4096, and the notification raised at the end reports the clamped
					// value.
					if (_buffersize < 4096)
					{
						_buffersize = 4096;
					}
					// PrePost is recomputed first so the pre-trigger count fits the new size
					// before the cursor and acquisition time are refreshed.
					SetupPrePost();
					if (Coordinator != null && Coordinator.UsedHardware != null)
					{
						// The buffer size decides which FFT lengths the hardware allows: the
						// list's work mode is updated, other view models get a WM1_ tag, and the
						// FFT index is moved with CheckSelectedDown.
						int wm1 = Coordinator.UsedHardware.GetOptionListWorkMode( OptionListKey.olkFftBufLengths, BufferSize);
						FftBufLengthList.WorkMode = wm1;
						RequestOptionsSync( string.Format("WM1_{0}", wm1));
						FftBufLengthSelectedIndex = FftBufLengthList.CheckSelectedDown( FftBufLengthSelectedIndex );
					}

					SetOption( "BufferSize", BufferSize);
					CalcAcquisitionTime();
					RaisePropertyChanged( new string[] {"BufferSize", "BufferDeviceHeader"});
				}
			}
		}
		public int PrePostPercent
		{
			get
			{
				return _prepostpercent;
			}
			set
			{
				if (_prepostpercent != value)
				{
					_prepostpercent = value;
					SetupPrePost();
					RaisePropertyChanged( new string[] {"PrePostPercent", "BufferPrePostHeader"});

					// The options store the post-trigger share, so 30 percent pre is saved as 70.
					SetOption( "PostTriggerPercent", 100 - PrePostPercent);
				}
			}
		}
		/// <summary>
		/// Private derived pre-trigger sample count, set only by SetupPrePost; each change
		/// republishes the T cursor.
		/// </summary>
		int PrePost
		{
			get 
			{
				return _prepost;
			}
			set
			{
				if (_prepost != value)
				{
					_prepost = value;
					SetupCursorT();
					RaisePropertyChanged( "PrePost");
				}
			}
		}
		/// <summary>
		/// The last sampling-rate entry enables the AUX input and every other valid entry the AUX
		/// output: with five entries, index 4 enables input and 0 to 3 output, and a negative index
		/// disables both.
		/// </summary>
		public bool AUXInputEnabled { get { return SamplingRateSelectedIndex >= 0 && SamplingRateSelectedIndex == SamplingRateList.Count - 1; } }
		public bool AUXOutputEnabled { get { return SamplingRateSelectedIndex >= 0 && SamplingRateSelectedIndex < SamplingRateList.Count - 1; } }

		/// <summary>
		/// The enable flags only notify the view; none of them is written by WriteOptions.
		/// </summary>
		public bool ScopeOptionsEnabled 
		{
			get 
			{
				return _scopeoptionsenabled;
			}
			set
			{
				if (_scopeoptionsenabled != value)
				{
					_scopeoptionsenabled = value;
					RaisePropertyChanged( "ScopeOptionsEnabled");
				}
			}
		}

		public bool LogicOptionsEnabled 
		{
			get 
			{
				return _logicoptionsenabled;
			}
			set
			{
				if (_logicoptionsenabled != value)
				{
					_logicoptionsenabled = value;
					RaisePropertyChanged( "LogicOptionsEnabled");
				}
			}
		}
		public bool PGOptionsEnabled 
		{
			get 
			{
				return _pgoptionsenabled;
			}
			set
			{
				if (_pgoptionsenabled != value)
				{
					_pgoptionsenabled = value;
					RaisePropertyChanged( "PGOptionsEnabled");
				}
			}
		}
		public bool AllOptionsEnabled 
		{
			get 
			{
				return _alloptionsenabled;
			}
			set
			{
				if (_alloptionsenabled != value)
				{
					_alloptionsenabled = value;
					RaisePropertyChanged( "AllOptionsEnabled");
				}
			}
		}
		/// <summary>
		/// Each logger setting forwards its new value to SetOption and is saved and restored by
		/// WriteOptions and ReadOptions.
		/// </summary>
		public bool LogStopOnError
		{
			get 
			{
				return _logstoponerror;
			}
			set 
			{
				if (_logstoponerror != value)
				{
					_logstoponerror = value;
					RaisePropertyChanged( "LogStopOnError");
					SetOption( "LogStopOnError", LogStopOnError);
				}
			}
		}

		public bool LogFFTDisable
		{
			get 
			{
				return _logfftdisable;
			}
			set 
			{
				if (_logfftdisable != value)
				{
					_logfftdisable = value;
					RaisePropertyChanged( "LogFFTDisable");
					SetOption( "LogFFTDisable", LogFFTDisable);
				}
			}
		}

		public bool IsLogger
		{
			get 
			{
				return _IsLogger;
			}
			set 
			{
				if (_IsLogger != value)
				{
					_IsLogger = value;
					RaisePropertyChanged( "IsLogger");
					SetOption( "IsLogger", IsLogger);
				}
			}
		}

		/// <summary>
		/// Not forwarded to the options; it is driven by device presence in the constructor and in
		/// SetupDependencies.
		/// </summary>
		public bool IsLoggerEnabled
		{
			get 
			{
				return _isloggerenabled;
			}
			set 
			{
				if (_isloggerenabled != value)
				{
					_isloggerenabled = value;
					RaisePropertyChanged( "IsLoggerEnabled");
				}
			}
		}

		public int LogMaxTime
		{
			get 
			{
				return _logmaxtime;
			}
			set 
			{
				if (_logmaxtime != value)
				{
					_logmaxtime = value;
					RaisePropertyChanged( "LogMaxTime");
					SetOption( "LogMaxTime", LogMaxTime);
				}
			}
		}

		public int LogMaxFileLen
		{
			get 
			{
				return _logmaxfilelen;
			}
			set 
			{
				if (_logmaxfilelen != value)
				{
					_logmaxfilelen = value;
					RaisePropertyChanged( "LogMaxFileLen");
					SetOption( "LogMaxFileLen", LogMaxFileLen);
				}
			}
		}

		public int LogRefreshGap
		{
			get 
			{
				return _logrefreshgap;
			}
			set 
			{
				if (_logrefreshgap != value)
				{
					_logrefreshgap = value;
					RaisePropertyChanged( "LogRefreshGap");
					SetOption( "LogRefreshGap", LogRefreshGap);
				}
			}
		}

		public string LogFileName
		{
			get 
			{
				return _logfilename;
			}
			set 
			{
				if (_logfilename != value)
				{
					_logfilename = value;
					RaisePropertyChanged( "LogFileName");
					SetOption( "LogFileName", LogFileName);
				}
			}
		}

		public bool BeepOnTrigger
		{
			get 
			{
				return _beepontrigger;
			}
			set 
			{
				if (_beepontrigger != value)
				{
					_beepontrigger = value;
					RaisePropertyChanged( "BeepOnTrigger");
					SetOption( "BeepOnTrigger", BeepOnTrigger);
				}
			}
		}

		public double InterLevelDelay
		{
			get 
			{
				return _interleveldelay;
			}
			set 
			{
				if (_interleveldelay != value)
				{
					// Normalization uses the current unit index, so callers changing both must set
					// the unit first, as OnPropertyChangeRequest and ReadOptions do. The limited
					// normalized value goes to the options and the published request, while the
					// field keeps the raw number.
					double v = Infrastructure.Helpers.LimitedNormalizedTime( value, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList);
					SetOption( "InterlevelDelayValue", v);
					_interleveldelay = value;
					RaisePropertyChanged( "InterLevelDelay");
					if (! PropertyChangeRequestActive)
						Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish( new Tuple<string, Object>("InterLevelDelay", v));
				}
			}
		}

		/// <summary>
		/// Follows the same steps as InterLevelDelay with its own unit index and option key.
		/// </summary>
		public double TriggerDelay
		{
			get 
			{
				return _triggerdelay;
			}
			set 
			{
				if (_triggerdelay != value)
				{
					double v = Infrastructure.Helpers.LimitedNormalizedTime( value, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList);
					SetOption( "TriggerDelayValue", v);
					_triggerdelay = value;
					RaisePropertyChanged( "TriggerDelay");
					if (! PropertyChangeRequestActive)
						Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish( new Tuple<string, Object>("TriggerDelay", v));
				}
			}
		}

		public int GeneratorEdge
		{
			get 
			{
				return _generatoredge;
			}
			set 
			{
				if (_generatoredge != value)
				{
					_generatoredge = value;
					RaisePropertyChanged( "GeneratorEdge");
					SetOption( "GeneratorEdge", GeneratorEdge);
				}
			}
		}

		public double GeneratorInputFrequency
		{
			get 
			{
				return _generatorinputfrequency;
			}
			set 
			{
				if (_generatorinputfrequency != value)
				{
					// The option receives the truncated int while the published request carries
					// the untruncated double. CalcAcquisitionTime runs again because it falls back
					// to this frequency when the sampling rate's frequency is zero.
					double d = Infrastructure.Helpers.NormalizedFrequency(value, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
					int v = (int) d;
					SetOption( "GIFValue", v);
					_generatorinputfrequency = value;
					RaisePropertyChanged( "GeneratorInputFrequency");
					CalcAcquisitionTime();
					if (! PropertyChangeRequestActive)
						Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish( new Tuple<string, Object>("GeneratorInputFrequency", d));
				}
			}
		}

		/// <summary>
		/// Same steps as the input frequency, without recalculating the acquisition time.
		/// </summary>
		public double GeneratorOutputFrequency
		{
			get 
			{
				return _generatoroutputfrequency;
			}
			set 
			{
				if (_generatoroutputfrequency != value)
				{
					double d = Infrastructure.Helpers.NormalizedFrequency(value, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList);
					int v = (int) d;
					SetOption( "GOFValue", v);
					_generatoroutputfrequency = value;
					RaisePropertyChanged( "GeneratorOutputFrequency");
					if (! PropertyChangeRequestActive)
						Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish( new Tuple<string, Object>("GeneratorOutputFrequency", d));
				}
			}
		}

		public int PGSequenceLength
		{
			get 
			{
				return _pgsequencelength;
			}
			set 
			{
				if (_pgsequencelength != value)
				{
					_pgsequencelength = value;
					RaisePropertyChanged( "PGSequenceLength");
					SetOption( "PGSequenceLength", PGSequenceLength);
				}
			}
		}

		public bool PGAutoLength
		{
			get 
			{
				return _pgautolength;
			}
			set 
			{
				if (_pgautolength != value)
				{
					_pgautolength = value;
					RaisePropertyChanged( "PGAutoLength");
					SetOption( "PGAutoLength", PGAutoLength);
				}
			}
		}

		/// <summary>
		/// Updated from the ArenaFileChanged event; it is neither passed to SetOption nor saved by
		/// WriteOptions.
		/// </summary>
		public string ArenaFileName
		{
			get
			{
				return _arenafilename;
			}
			set
			{
				if (_arenafilename != value)
				{
					_arenafilename = value;
					RaisePropertyChanged( "ArenaFileName");
				}
			}
		}

		#endregion Public Properties

		#region Calculations

		/// <summary>
		/// Builds the text as buffer size over sampling frequency times the RAM multiplier of the
		/// selected mode: 65536 samples at 1000000 Hz with multiplier 1 gives 0.065536 s before
		/// unit scaling. A negative index returns before the cursor update; a zero frequency keeps
		/// "?" but still republishes the cursor.
		/// </summary>
		private void CalcAcquisitionTime()
		{
			string value = "?";
			if (SamplingRateSelectedIndex < 0)
			{
				AcquisitionTime = value;	// error
				return;
			}
			if (DeviceModeSelectedIndex < 0)
			{
				AcquisitionTime = value;	// error
				return;
			}

			Infrastructure.OptionItem item = SamplingRateList[SamplingRateSelectedIndex];
			Infrastructure.OptionItem modeitem = DeviceModeList[DeviceModeSelectedIndex];
			if (item != null && modeitem != null)
			{
				// The sampling-rate payload is a pair whose first item is the frequency; a zero
				// there makes the normalized, truncated generator input frequency act as the
				// clock.
				Tuple<Int32, Int32> tpl = (item.PayLoad as Tuple<Int32, Int32>);
				Int32 frequency = tpl.Item1;

				if (frequency == 0)
				{
					double d = Infrastructure.Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList);
					frequency = (int) d;
				}

				// The mode payload is a DeviceModeType whose RAM multiplier scales the time, so a
				// multiplier of 2 turns 0.065536 s into 0.131072 s.
				Infrastructure.DeviceModeType dmt = (Infrastructure.DeviceModeType) modeitem.PayLoad;
				Int32 multiplier = Infrastructure.Helpers.RAMMultiplier(dmt);

				if (frequency != 0)
				{
					double bufferacquisitiontime = ((double) BufferSize / (double) frequency) * multiplier;
					string s;
					// The helper yields a factor applied to the value and a prefix string; for the
					// k and M prefixes the value is multiplied back out and the prefix dropped, so
					// those prefixes never appear before "s".
					double f = Infrastructure.Helpers.GetProperUnit( bufferacquisitiontime, out s);
					bufferacquisitiontime *= f;
					if (s == "k") 
					{
						bufferacquisitiontime *= 1000;
						s = "";
					}
					if (s == "M") 
					{
						bufferacquisitiontime *= 1000000;
						s = "";
					}
					value = Infrastructure.Helpers.RoundInUnit(bufferacquisitiontime).ToString() + " " + s + "s";
				}
			}

			AcquisitionTime = value;
			// Every recalculation also republishes the T cursor, because changes to device mode,
			// rate and buffer all affect its position.
			SetupCursorT();
		}

		#endregion Calculations

		#region Private Methods
		void SetupCursorT()
		{
			// With no hardware attached the trigger offset stays zero.
			int trigOffset = 0;
			if (Coordinator.UsedHardware != null)
			{
				trigOffset = (int) Coordinator.UsedHardware.GetOption( Infrastructure.OptionKey.okTriggerOffset, new System.Tuple<Infrastructure.DeviceModeType, Int32>( (Infrastructure.DeviceModeType) Coordinator.UsedDeviceMode, SamplingRateSelectedIndex));
			}
			int mul = Infrastructure.Helpers.RAMMultiplier( (Infrastructure.DeviceModeType) Coordinator.UsedDeviceMode);
			// The cursor position is measured in memory units. The pre-trigger count is scaled by
			// the RAM multiplier for the active device mode, and then offset by the trigger
			// offset the hardware reports for that mode and sampling clock. For example, with mul =
			// 2, PrePost = 1352 and trigOffset = 10, the cursor goes to 2714.
			int toT = mul * PrePost + trigOffset;
			// A position at or past the end of the scaled buffer is pulled back to two units
			// before it: with mul 1, BufferSize 4096, PrePost 4096 and offset 10, the 4106 becomes
			// 4094.
			if (toT >= mul * BufferSize)
				toT = mul * BufferSize - 2;
			// A negative trigger offset could push the position below zero, so the position
			// is floored at the buffer start.
			if (toT < 0)
				toT = 0;
			Coordinator.LocalEventAggregator.GetEvent<Infrastructure.Events.NewCursorPosition>().Publish( new Tuple<bool, Infrastructure.CursorType, int, Infrastructure.Calculations.CursorGroup>( false, Infrastructure.CursorType.T, toT, UsedCursorGroup));
		}

		/// <summary>
		/// An empty name means full setup, from SetDefaults and ReadOptions;
		/// "DeviceModeSelectedIndex" comes from that property's setter, and any other name does
		/// nothing.
		/// </summary>
		void SetupDependencies( string propname)
		{
			if (propname == "" || propname == "DeviceModeSelectedIndex")
			{
				Infrastructure.DeviceModeType mt = (Infrastructure.DeviceModeType) DeviceModeList[_devicemodeselectedindex].PayLoad;
				string text = (string) DeviceModeList[_devicemodeselectedindex].DisplayValue;

				// The hardware decides which sampling rates are valid for the mode type; the list
				// is narrowed, the work mode announced with a WM_ tag, and the current sampling
				// index re-checked against it.
				int wm2 = Coordinator.UsedHardware.GetOptionListWorkMode( OptionListKey.olkSamplingRates, new System.Tuple<int>((int) mt));
				SamplingRateList.WorkMode = wm2;
				RequestOptionsSync( string.Format("WM_{0}", wm2));
				SamplingRateSelectedIndex = SamplingRateList.CheckSelected( SamplingRateSelectedIndex);

				if (propname == "")	// initial setup
				{
					SetupPrePost();

					IsLoggerEnabled = Coordinator.UsedDeviceInfo.IsDevicePresent;
					// Without a device the logger settings are cleared through their setters, so
					// each cleared value is also written with SetOption.
					if (! Coordinator.UsedDeviceInfo.IsDevicePresent)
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
		/// <summary>
		/// Rounds the pre-trigger share and clears the lowest bit to make it even: BufferSize 8192
		/// at 33 percent gives 2703.36, rounded to 2703, stored as 2702. The result is then kept
		/// within 0 to BufferSize.
		/// </summary>
		private void SetupPrePost()
		{
			int v = (int) System.Math.Round( BufferSize * (PrePostPercent/100.0), 0);
			v &= ~1;	// even value only
			if (v < 0)
				v = 0;
			if (v > BufferSize)
				v = BufferSize;
			PrePost = v;
		}
		/// <summary>
		/// Payloads that are not a string and object pair are ignored, and Item2 must be a boxed
		/// double. Each case splits the value into number and unit index and sets the unit before
		/// the value so the value setter normalizes with the matching unit; unknown names change
		/// nothing.
		/// </summary>
		private void OnPropertyChangeRequest( Object ob)
		{
			Tuple<string, Object> tpl = ob as Tuple<string, Object>;
			if (tpl != null)
			{
				string s = tpl.Item1;
				PropertyChangeRequestActive = true;
				switch (s)
				{
				case "InterLevelDelay":
					{
						double d;
						int ndx;
						double v = (double) tpl.Item2;
	
						d = Infrastructure.Helpers.DenormalizedTime( v, out ndx, TimeUnitsList);
						InterLevelDelayTimeUnitSelectedIndex = ndx;
						InterLevelDelay = d;
					}
					break;
				case "TriggerDelay":
					{
						double d;
						int ndx;
						double v = (double) tpl.Item2;
	
						d = Infrastructure.Helpers.DenormalizedTime( v, out ndx, TimeUnitsList);
						TriggerDelayTimeUnitSelectedIndex = ndx;
						TriggerDelay = d;
					}
					break;
				case "GeneratorInputFrequency":
					{
						double d;
						int ndx;
						double v = (double) tpl.Item2;
	
						d = Infrastructure.Helpers.DenormalizedFrequency( v, out ndx, FrequencyUnitsList);
						GeneratorInputFrequencyUnitSelectedIndex = ndx;
						GeneratorInputFrequency = d;
						break;
					}
				case "GeneratorOutputFrequency":
					{
						double d;
						int ndx;
						double v = (double) tpl.Item2;
	
						d = Infrastructure.Helpers.DenormalizedFrequency( v, out ndx, FrequencyUnitsList);
						GeneratorOutputFrequencyUnitSelectedIndex = ndx;
						GeneratorOutputFrequency = d;
						break;
					}
				}
				PropertyChangeRequestActive = false;
			}

		}
		private void OnArenaFileChanged( string fnm)
		{
			ArenaFileName = fnm;
		}
		/// <summary>
		/// Messages sent by this same instance are skipped. For the three known tags the value is
		/// reread from the hardware options through the normal setter; since setters act only on a
		/// changed value, a matching value ends the exchange instead of echoing back. WM_ and WM1_
		/// tags land in the default branch.
		/// </summary>
		private void OnOptionsSyncRequired( Object ob)
		{
			Tuple<ViewModelBase, string> tpl = ob as Tuple<ViewModelBase, string>;
			if (tpl != null && tpl.Item1 != this)
			{
				if (Coordinator != null && Coordinator.HardwareOptions != null)
				{
					string mode = tpl.Item2;
					switch (mode)
					{
					case "SamplingRateSelectedIndex":
						SamplingRateSelectedIndex = Coordinator.HardwareOptions.IntOption( "SamplingClock");
						break;
					case "CaptureModeSelectedIndex":
						GeneralMode = Coordinator.HardwareOptions.IntOption( "GeneralMode");
						break;
					case "FftBufLengthSelectedIndex":
						FftBufLengthSelectedIndex = Coordinator.HardwareOptions.IntOption( "FftBufferSize");
						break;
					default:
						break;
					}
				}
			}
		}

		#endregion Private Methods

		#region Options

		// Defaults

		public override void SetDefaults( Infrastructure.OptionBag bag)
		{
			base.SetDefaults(bag);
			// Without a device the bag's buffer size becomes 64 * 1024 = 65536 samples and the FFT
			// index 0, written after the base defaults so they replace any base value for those
			// keys.
			if (Coordinator.UsedDeviceInfo.IsDevicePresent == false)
			{
				bag.SetOption( "BufferSize", 64 * 1024);
				bag.SetOption( "FftBufferSize", 0);
			}
			// The full dependency setup runs last, on the current property values.
			SetupDependencies( "");
		}

		// Read
		public override void ReadOptions( Infrastructure.OptionBag bag)
		{
			// Device mode is read before the sampling clock because its setter can replace the
			// sampling index through CheckSelected; reading the clock afterwards restores the
			// saved value.
			DeviceModeSelectedIndex = bag.IntOption( "DeviceMode");

			SamplingRateSelectedIndex = bag.IntOption( "SamplingClock");

			InterLevelConditionSelectedIndex = bag.IntOption( "InterlevelCondition");
			DigitalInputTresholdSelectedIndex = bag.IntOption( "DigitalInputTreshold");
			PinAuxSelectedIndex = bag.IntOption( "PinAux");
			PGResolutionSelectedIndex = bag.IntOption( "PGResolution");
			DigitalOutputTresholdSelectedIndex = bag.IntOption( "DigitalOutputTreshold");

			{
				double d;
				int ndx;
				// Each delay is split into number and unit, with the unit set first so the value
				// setter normalizes with it; the bag must hold a boxed double under these keys or
				// the cast throws.
				d = Infrastructure.Helpers.DenormalizedTime( (double) bag.GetOption( "InterlevelDelayValue"), out ndx, TimeUnitsList);
				InterLevelDelayTimeUnitSelectedIndex = ndx;
				InterLevelDelay = d;

				d = Infrastructure.Helpers.DenormalizedTime( (double) bag.GetOption( "TriggerDelayValue"), out ndx, TimeUnitsList);
				TriggerDelayTimeUnitSelectedIndex = ndx;
				TriggerDelay = d;
			}

			GeneralMode = bag.IntOption( "GeneralMode");
			// BufferSize comes before FftBufferSize because its setter can move the FFT index
			// down, so the saved index is applied afterwards; PrePostPercent follows so
			// SetupPrePost works on the loaded size.
			BufferSize = bag.IntOption( "BufferSize");
			FftBufLengthSelectedIndex = bag.IntOption( "FftBufferSize");
			PrePostPercent = 100 - bag.IntOption( "PostTriggerPercent");
			// These bool casts need a boxed bool under each key; a missing or differently typed
			// value makes the unboxing cast throw.
			BeepOnTrigger = (bool) bag.GetOption( "BeepOnTrigger");
			GeneratorEdge = bag.IntOption( "GeneratorEdge");
			{
				double d;
				int ndx;
				// Frequencies are saved as whole numbers and converted back to double before being
				// split into value and unit.
				d = Infrastructure.Helpers.DenormalizedFrequency( (double) bag.IntOption( "GIFValue"), out ndx, FrequencyUnitsList);
				GeneratorInputFrequencyUnitSelectedIndex = ndx;
				GeneratorInputFrequency = d;

				d = Infrastructure.Helpers.DenormalizedFrequency( (double) bag.IntOption( "GOFValue"), out ndx, FrequencyUnitsList);
				GeneratorOutputFrequencyUnitSelectedIndex = ndx;
				GeneratorOutputFrequency = d;
			}

			PGSequenceLength = bag.IntOption( "PGSequenceLength");
			PGAutoLength = (bool) bag.GetOption( "PGAutoLength");

			IsLogger = (bool) bag.GetOption( "IsLogger");
			LogStopOnError = (bool) bag.GetOption( "LogStopOnError");
			LogFFTDisable = (bool) bag.GetOption( "LogFFTDisable");
			LogMaxTime = bag.IntOption( "LogMaxTime");
			LogMaxFileLen = bag.IntOption( "LogMaxFileLen");
			LogRefreshGap = bag.IntOption( "LogRefreshGap");
			LogFileName = bag.StringOption( "LogFileName");

			base.ReadOptions( bag);
			// Runs after every property and the base options are loaded, re-checking the sampling
			// rate against the loaded device mode and clearing logger settings when no device is
			// present.
			SetupDependencies( "");
		}

		// Write
		public override void WriteOptions( Infrastructure.OptionBag bag)
		{
			// Writes the keys ReadOptions reads, in the forms it expects: delays as normalized
			// time, frequencies truncated to int, and the post-trigger share as 100 minus
			// PrePostPercent.
			bag.SetOption( "DeviceMode", DeviceModeSelectedIndex);

			bag.SetOption( "SamplingClock", SamplingRateSelectedIndex);
			
			bag.SetOption( "InterlevelCondition", InterLevelConditionSelectedIndex);
			bag.SetOption( "DigitalInputTreshold", DigitalInputTresholdSelectedIndex);
			bag.SetOption( "PinAux", PinAuxSelectedIndex);
			bag.SetOption( "PGResolution", PGResolutionSelectedIndex);
			bag.SetOption( "DigitalOutputTreshold", DigitalOutputTresholdSelectedIndex);
			{
				bag.SetOption( "InterlevelDelayValue", Infrastructure.Helpers.NormalizedTime(InterLevelDelay, InterLevelDelayTimeUnitSelectedIndex, TimeUnitsList));
				bag.SetOption( "TriggerDelayValue", Infrastructure.Helpers.NormalizedTime(TriggerDelay, TriggerDelayTimeUnitSelectedIndex, TimeUnitsList));
			}
			bag.SetOption( "GeneralMode", GeneralMode);
			bag.SetOption( "BufferSize", BufferSize);
			bag.SetOption( "FftBufferSize", FftBufLengthSelectedIndex);
			bag.SetOption( "PostTriggerPercent", 100 - PrePostPercent);
			bag.SetOption( "BeepOnTrigger", BeepOnTrigger);
			bag.SetOption( "GeneratorEdge", GeneratorEdge);
			{
				bag.SetOption( "GIFValue", (int) Infrastructure.Helpers.NormalizedFrequency(GeneratorInputFrequency, GeneratorInputFrequencyUnitSelectedIndex, FrequencyUnitsList));
				bag.SetOption( "GOFValue", (int) Infrastructure.Helpers.NormalizedFrequency(GeneratorOutputFrequency, GeneratorOutputFrequencyUnitSelectedIndex, FrequencyUnitsList));
			}
			bag.SetOption( "PGSequenceLength", PGSequenceLength);
			bag.SetOption( "PGAutoLength", PGAutoLength);

			bag.SetOption( "IsLogger", IsLogger);
			bag.SetOption( "LogStopOnError", LogStopOnError);
			bag.SetOption( "LogFFTDisable", LogFFTDisable);
			bag.SetOption( "LogMaxTime", LogMaxTime);
			bag.SetOption( "LogMaxFileLen", LogMaxFileLen);
			bag.SetOption( "LogRefreshGap", LogRefreshGap);
			bag.SetOption( "LogFileName", LogFileName);

			base.WriteOptions( bag);
		}

		#endregion Options
	}
}
