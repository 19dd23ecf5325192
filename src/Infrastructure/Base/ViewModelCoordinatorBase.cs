/*
 * Coordinates one measurement arena: the view models registered by a subclass, their views, one
 * device's hardware, and an options bag that is loaded from and saved to .dqo files. When a device
 * is given, the constructor links it, chooses a unique arena ID, registers the coordinator's
 * commands with the global command proxy and subscribes to its own event aggregator; it then
 * builds the view models, loads defaults and the recent options file, and starts them. ShutDown
 * and ForceExit undo that setup. Measures from capture, log files and signal files go into a
 * two-slot pool that is swapped under a lock and passed on through SignalNewMeasure, mostly from a
 * 200 ms dispatcher timer. Subclasses supply the views, channel order, exports and device-mode
 * reactions through abstract and virtual members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;
using Nini.Config;
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Globalization;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using Infrastructure.Calculations;
using Infrastructure.Commands;
using Infrastructure.Converters;
using Infrastructure.Events;


namespace Infrastructure.Base
{
    /// <summary>
    /// IActiveAware is met through IsActive and IsActiveChanged, and INotifyPropertyChanged is
    /// raised for ArenaIDDescription when a capture starts or completes.
    /// </summary>
    public abstract class ViewModelCoordinatorBase : IActiveAware, INotifyPropertyChanged
    {
		#region Public declarations

	    /// <summary>
	    /// Minimum gap in milliseconds between logger state checks in OnPeriodicCheck; a check
	    /// fires only once more than this much time has passed since the last one.
	    /// </summary>
	    private const int LoggerStateCheckPeriod = 1000;
		/// <summary>
		/// Created per coordinator in the constructor, so capture, trigger and file events stay
		/// within this arena; shell title changes go instead to the global IEventAggregator from
		/// the service locator.
		/// </summary>
		public readonly IEventAggregator LocalEventAggregator;

	    /// <summary>
	    /// Copied from the device info; it names the INI section holding RecentFileName, forms part
	    /// of MainFileName, is saved into options files as OptionsLastDeviceName_Mode, and Open
	    /// compares it with that value when a device is present. Without a device it stays empty.
	    /// </summary>
	    public string UsedIniConfigName = "";

	    /// <summary>
	    /// Set only by SetupAnalogDigital and cast back to DeviceModeType for file stamps, log file
	    /// names and the signal file trailer.
	    /// </summary>
	    public int UsedDeviceMode = 0;

	    /// <summary>
	    /// Taken from the IsLogger option when a capture starts and cleared in OnCaptureCompleted;
	    /// while true, the timer path sends periodic logger state checks.
	    /// </summary>
	    public bool LoggerActive;
		
		/// <summary>
		/// Taken from the LogFFTDisable option at capture start, passed to
		/// OnCaptureRunStateChanged, and cleared when the capture completes.
		/// </summary>
		public bool FFTDisable;

	    /// <summary>
	    /// Prefix that is joined directly to the arena ID to form MainFileName, with no separator
	    /// added, so it must end in one itself.
	    /// </summary>
	    public static string CommonDataSubpath;

	    public static string CommonPersistentDataSubpath;
		#endregion

		#region Protected declarations

	    /// <summary>
	    /// Count of timer ticks that follow once capture has stopped. At 200 ms the count goes 10,
	    /// 9 … 0, -1, so the timer stops on the 11th idle tick, about 2.2 seconds after the capture
	    /// ends.
	    /// </summary>
	    private const int RestTicksLength = 10;
		/// <summary>
		/// Default tick period in milliseconds; timerIntervallSpan holds the same value and is
		/// restored by the first tick after SetTimerIntervall changes it.
		/// </summary>
		private const int TimerIntervall = 200;
        private static readonly TimeSpan timerIntervallSpan = new TimeSpan(0, 0, 0, 0, TimerIntervall);
        /// <summary>
        /// Read from the hardware option okDigitalChannelsMaxCount; it stays 0 when the hardware
        /// returns null for that option.
        /// </summary>
        protected int maximumDigitalChannelsCount;
        protected int actualDigitalChannelsCount;
        protected int actualPGChannelsCount;
        /// <summary>
        /// True when the hardware can carry more digital channels than the current mode uses;
        /// computed at the end of SetupAnalogDigital.
        /// </summary>
        protected bool isDigitalChannelsHalfCount;
	    /// <summary>
	    /// Set when a capture starts, then reused by OnPeriodicCheck as the time of the last logger
	    /// state check.
	    /// </summary>
	    private DateTime loggerStarted;

		#endregion

		#region Private declarations

	    /// <summary>
	    /// Two slots: usedMeasureIndex selects the slot being shown, and the other slot receives
	    /// the next measure. Both start as null. The list itself is the lock object for every fill
	    /// and swap.
	    /// </summary>
	    private readonly List<Measure> measurePool;
	    private int usedMeasureIndex;
	    /// <summary>
	    /// Set under the lock when the back slot is filled and cleared by the swap; it is read once
	    /// without the lock as a quick test, then checked again inside the lock before swapping.
	    /// </summary>
	    private bool isNewMeasureReady;

	    /// <summary>
	    /// Set per device mode by SetupAnalogDigital and passed to SignalNewDeviceMode when the
	    /// mode changes.
	    /// </summary>
	    protected bool analogEnabled;
	    protected bool digitalEnabled;

		/// <summary>
		/// Null after a capture starts and after a log file fails validation; OpenLoggedData sets
		/// it, and each change is reported through OnUsedLoggerDataChanged.
		/// </summary>
		public LoggerData UsedLoggerData;

		/// <summary>
		/// Runs once, from the constructor, while ViewModelBase.CurrentCoordinator points at this
		/// coordinator. Only view models added here through RegisterViewModel later get defaults,
		/// options, Start and Stop.
		/// </summary>
		protected abstract void CreateViewModels();
		protected abstract FrameworkElement CreateMainView();
	    public abstract void SetupAllOptions(bool enable);

	    /// <summary>
	    /// The commands are created in the constructor only when a device is given, and stay null
	    /// otherwise. Each is added to the matching composite command of GlobalCommandsProxy and
	    /// removed again in DeregisterComponents.
	    /// </summary>
	    private readonly DelegateCommand commandsaveall;
        private readonly DelegateCommand commandexit;
        private readonly DelegateCommand commandforceexit;
        private readonly CoordinatorDelegateCommand commandopen;
        private readonly CoordinatorDelegateCommand commandopenloggeddata;
		private readonly CoordinatorDelegateCommand commandopensignals;
        private readonly CoordinatorDelegateCommand commandsave;
        private readonly CoordinatorDelegateCommand commandsaveas;
        private readonly CoordinatorDelegateCommand commandsavesignalsas;
		public readonly CoordinatorDelegateCommand<object> Commandvibro;
        private readonly CoordinatorDelegateCommand<object> commandtriggersetup;
        private readonly CoordinatorDelegateCommand<object> commandcapture;
        private readonly CoordinatorDelegateCommand<object> commandzoom;
        private readonly CoordinatorDelegateCommand<object> commandjumptocursor;
	    /// <summary>
	    /// This command is built without a can-execute delegate, unlike the others.
	    /// </summary>
	    private readonly CoordinatorDelegateCommand<InterpreterToParsedResultsConverter.InterpretedResult> commandJumpToResult;

		#endregion

		#region Properties

	    public object ThisObject {get { return this; }}

	    /// <summary>
	    /// Set in the constructor: the device's user name, with " - (n)" appended when that name is
	    /// already used in the coordinator registry, or the start-up header text when there is no
	    /// device.
	    /// </summary>
	    public string ArenaID {get; private set;}

        /// <summary>
        /// Fills ArenaID into either the running or the stopped menu text, depending on
        /// IsCaptureRunning.
        /// </summary>
        public string ArenaIDDescription            
        {
            get
            {
                return string.Format(this.IsCaptureRunning ? Infrastructure.Resources.Strings.WindowMenuItemCaptureRunning : Infrastructure.Resources.Strings.WindowMenuItemCaptureStopped, this.ArenaID);
            }
        }

        public FrameworkElement MainView {get; private set;}

		/// <summary>
		/// Null until the HardwareContext is created, which happens after the view models are built
		/// and only when hardware is present.
		/// </summary>
		public OptionBag HardwareOptions
		{
			get
			{
				return this.UsedHardwareContext != null ? this.UsedHardwareContext.HardwareOptions : null;
			}
		}

        public IHardware UsedHardware {get; private set;}
        public DeviceInfo UsedDeviceInfo {get; private set;}

		/// <summary>
		/// Returns the front slot of the measure pool without taking the lock; it is null until the
		/// first swap brings in a measure.
		/// </summary>
		protected Measure UsedMeasure
		{
			get
			{
				return this.measurePool[this.usedMeasureIndex];
			}
		}

		/// <summary>
		/// The options file that Save and Open use by default; MainFileName is the per-arena
		/// default that it starts from.
		/// </summary>
		private string FileName {get; set;}
		private string MainFileName {get; set;}
		/// <summary>
		/// Shows only the file's name: for ArenaID "Scope" and FileName "cfg/a.dqo",
		/// TitleFormatArenaFile gets "Scope" and "a.dqo". While FileOpened is false, only the arena
		/// ID is used.
		/// </summary>
		public string ArenaTitle {get {return !this.FileOpened ? string.Format(Infrastructure.Resources.Strings.TitleFormatArena, this.ArenaID) : string.Format(Infrastructure.Resources.Strings.TitleFormatArenaFile, this.ArenaID, Path.GetFileName(this.FileName));}}
		public IZoomer Zoomer {get; set;}

		/// <summary>
		/// Volatile because it is written when a capture starts or completes and read by
		/// can-execute checks and the timer, so each read gets the latest value.
		/// </summary>
		public volatile bool IsCaptureRunning;
		protected volatile bool isCaptureAborting;
		/// <summary>
		/// Handle from the device info's link; ShutDown and ForceExit pass it back to
		/// UnLinkCoordinator.
		/// </summary>
		private readonly int deviceInfoHandle;
        public HardwareContext UsedHardwareContext;
		/// <summary>
		/// Keyed by each view model's Tag; each entry pairs the view model with the views that have
		/// already resolved it.
		/// </summary>
		private readonly Dictionary<int, Tuple<ViewModelBase, List<FrameworkElement>>> ViewModels;

	    /// <summary>
	    /// Controls which title format ArenaTitle uses; it is set when a config section exists at
	    /// construction and after a successful Open or Save As.
	    /// </summary>
	    private bool FileOpened;

		/// <summary>
		/// Target of the zoom and jump commands; while it is null, CanZoom and CanJumpToCursor
		/// return false.
		/// </summary>
		public ViewModelBase CurrentZoomPanel;

		/// <summary>
		/// Last trigger level sent to the hardware; reset to Int32.MinValue at capture start so
		/// that the next move is sent.
		/// </summary>
		private int lastSentTriggerLevel;
	    private readonly DispatcherTimer baseTimer;
	    private long lastTicks;
	    private int restTicks;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the handler to a local first, so a subscriber leaving between the null test and
		/// the call cannot cause a null invocation.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Without device info the constructor skips the whole device branch: no timer, commands,
		/// subscriptions or hardware context, and ArenaID becomes the start-up header.
		/// </summary>
		public ViewModelCoordinatorBase() : this(null, null, 0)
		{
		}

		public ViewModelCoordinatorBase(DeviceInfo di, int pgchan) : this(di, null, pgchan)
		{
		}

	    public ViewModelCoordinatorBase(DeviceInfo di, string fnm, int pgchan)
		{
		    this.ViewModels = new Dictionary<int, Tuple<ViewModelBase, List<FrameworkElement>>>();

			this.UsedDeviceInfo = di;
			this.FileName = fnm;
			this.actualPGChannelsCount = pgchan;
			this.LocalEventAggregator = new EventAggregator();

			this.measurePool = new List<Measure>();
			// Both pool slots start empty, so UsedMeasure is null and save-signals stays disabled
			// until a measure arrives.
			this.measurePool.Add(null);
			this.measurePool.Add(null);
			this.usedMeasureIndex = 0;

			this.lastTicks = 0;

			if (this.UsedDeviceInfo != null)
			{
				this.UsedIniConfigName = this.UsedDeviceInfo.IniConfigName;
				// Only a device that is present is recorded as last used in the
				// DeviceInfoRegistry.
				if (this.UsedDeviceInfo.IsDevicePresent)
				{
					DeviceInfoRegistry dr = ServiceLocator.Current.GetInstance<DeviceInfoRegistry>();
					dr.LastUsedDeviceName = this.UsedDeviceInfo.Name;
					dr.LastUsedDeviceSerial = this.UsedDeviceInfo.Serial;
					dr.LastUsedDeviceMode = this.UsedDeviceInfo.IniDeviceMode;
					dr.LastUsedDeviceModeIndex = this.UsedDeviceInfo.LastUsedDeviceModeIndex;
				}
				// The timer is created stopped; StartCapture or SetTimerIntervall start it.
				this.baseTimer = new DispatcherTimer();
				this.baseTimer.Interval = timerIntervallSpan;
				this.baseTimer.Stop();
				this.baseTimer.Tick += this.BaseTimer_Tick;
				
				this.deviceInfoHandle = this.UsedDeviceInfo.GetNewLinkHandle();
				this.UsedDeviceInfo.LinkCoordinator(this, this.deviceInfoHandle);
				this.UsedHardware = UsedDeviceInfo.DeviceHardware;

				// The option comes back as an object, so a null result leaves the maximum at 0
				// instead of failing the cast.
				object o = this.UsedHardware.GetOption(OptionKey.okDigitalChannelsMaxCount);
				if (o != null)
				{
					this.maximumDigitalChannelsCount = (int)o;
				}
				// Sets UsedDeviceMode, the enabled flags and the channel counts before any view
				// model exists, so they can read them while being built.
				this.SetupAnalogDigital((DeviceModeType)this.UsedDeviceInfo.IniDeviceMode);

				CoordinatorRegistry cr = ServiceLocator.Current.GetInstance<CoordinatorRegistry>();
				// Tries "Name", then "Name - (1)", "Name - (2)" and so on until the registry no
				// longer contains this coordinator under that ID. This coordinator is registered
				// further down, so it cannot match itself here.
				for (int i = 0; true; i++)
				{
					this.ArenaID = i == 0 ? this.UsedDeviceInfo.UserName : string.Format("{0} - ({1})", this.UsedDeviceInfo.UserName, i);
					if (!cr.Contains(this))
					{
						break;
					}
				}
				// For example, ArenaID "Scope - (1)" and config name "Cfg" give CommonDataSubpath
				// + "Scope - (1)_Cfg.dqo".
				this.MainFileName = CommonDataSubpath + ArenaID + "_" + UsedIniConfigName + ".dqo";

				if (string.IsNullOrWhiteSpace(this.FileName))
				{
					this.FileName = MainFileName;
				}

				// The INI section is created when it is missing, so the RecentFileName lookup
				// below normally finds a config.
				string section = this.UsedIniConfigName;
				IniConfigSource source = ServiceLocator.Current.GetInstance<IniConfigSource>();
				IConfig config = source.Configs[section];
				if (config == null)
				{
					source.AddConfig(section);
					config = source.Configs[section];
				}
				if (config != null)
				{
					string dfn = this.FileName;
					// The stored recent file replaces the default only when it ends in ".dqo"; a
					// stored "old.txt" falls back to the value before the lookup.
					this.FileName = config.GetString("RecentFileName", dfn);
					if (!this.FileName.EndsWith(".dqo"))
					{
						this.FileName = dfn;
					}
					// Set whenever the config exists, even if the named file does not exist; in
					// that case the later Open returns false without a message.
					this.FileOpened = true;
				}

				// Save All, Exit and Force Exit are plain DelegateCommands; the rest are
				// CoordinatorDelegateCommands that receive this coordinator as well.
				this.commandsaveall = new DelegateCommand(this.SaveAllExecute, this.SaveAllCanExecute);
				this.commandexit = new DelegateCommand(this.ExitExecute, this.ExitCanExecute);
				this.commandforceexit = new DelegateCommand(this.ForceExitExecute, this.ExitCanExecute);
				this.commandopen = new CoordinatorDelegateCommand(this, this.CommandOpenExecute, this.CommandOpenCanExecute);
				this.commandopenloggeddata = new CoordinatorDelegateCommand(this, this.CommandOpenLoggedDataExecute, this.CommandOpenLoggedDataCanExecute);
				this.commandopensignals = new CoordinatorDelegateCommand(this, this.CommandOpenSignalsExecute, this.CommandOpenSignalsCanExecute);
				this.commandsave = new CoordinatorDelegateCommand(this, this.CommandSaveExecute, this.CommandSaveCanExecute);
				this.commandsaveas = new CoordinatorDelegateCommand(this, this.CommandSaveAsExecute, this.CommandSaveAsCanExecute);
				this.commandsavesignalsas = new CoordinatorDelegateCommand(this, this.CommandSaveSignalsAsExecute, this.CommandSaveSignalsAsCanExecute);
				this.commandcapture = new CoordinatorDelegateCommand<object>(this, this.CommandCaptureExecute, this.CommandCaptureCanExecute);
				this.Commandvibro = new CoordinatorDelegateCommand<object>(this, this.CommandVibroExecute, this.CommandVibroCanExecute);
				this.commandtriggersetup = new CoordinatorDelegateCommand<object>(this, this.CommandTriggerSetupExecute, this.CommandTriggerSetupCanExecute);
				this.commandzoom = new CoordinatorDelegateCommand<object>(this, this.CommandZoomExecute, this.CommandZoomCanExecute);
				this.commandjumptocursor = new CoordinatorDelegateCommand<object>(this, this.CommandJumpToCursorExecute, this.CommandJumpToCursorCanExecute);
				this.commandJumpToResult = new CoordinatorDelegateCommand<InterpreterToParsedResultsConverter.InterpretedResult>(this, this.CommandJumpToResultExecute);

				// Registering with the global composite commands lets shell-level menus and keys
				// reach this arena; DeregisterComponents removes the same instances.
				GlobalCommandsProxy gp = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
				gp.CommandSaveAll.RegisterCommand(this.commandsaveall);
				gp.CommandExit.RegisterCommand(this.commandexit);
				gp.CommandForceExit.RegisterCommand(this.commandforceexit);
				gp.CommandOpen.RegisterCommand(this.commandopen);
				gp.CommandOpenLoggedData.RegisterCommand(this.commandopenloggeddata);
				gp.CommandOpenSignals.RegisterCommand(this.commandopensignals);
				gp.CommandSave.RegisterCommand(this.commandsave);
				gp.CommandSaveAs.RegisterCommand(this.commandsaveas);
				gp.CommandSaveSignalsAs.RegisterCommand(this.commandsavesignalsas);
				gp.CommandCapture.RegisterCommand(this.commandcapture);
				gp.CommandVibro.RegisterCommand(this.Commandvibro);
				gp.CommandTriggerSetup.RegisterCommand(this.commandtriggersetup);
				gp.CommandZoom.RegisterCommand(this.commandzoom);
				gp.CommandJumpToCursor.RegisterCommand(this.commandjumptocursor);
				gp.CommandJumpToInterpretedResult.RegisterCommand(this.commandJumpToResult);

				// The third argument keeps a strong reference to the subscriber, so these
				// subscriptions last until the explicit Unsubscribe calls in DeregisterComponents.
				// The capture handlers are marshalled to the UI thread.
				this.LocalEventAggregator.GetEvent<CaptureCompleted>().Subscribe(this.OnCaptureCompleted, ThreadOption.UIThread, true);
				this.LocalEventAggregator.GetEvent<CaptureProgressChanged>().Subscribe(this.OnCaptureProgressChanged, ThreadOption.UIThread, true);
				this.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Subscribe(this.OnCaptureRunningChanged, ThreadOption.UIThread, true);
				this.LocalEventAggregator.GetEvent<CaptureTriggerBeep>().Subscribe(this.OnCaptureTriggerBeep, ThreadOption.UIThread, true);
				// Trigger moves are handled on a background thread and only for Channel.A; other
				// channels are filtered out before the handler runs.
				this.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Subscribe(this.OnAnalogTriggerMoved, ThreadOption.BackgroundThread, true, args => args.Channel == Channel.A);
				// With no thread option given, mode changes run on the publisher's thread.
				this.LocalEventAggregator.GetEvent<DeviceModeChanged>().Subscribe(this.OnDeviceModeChanged, true);
			}
			else
			{
				this.ArenaID = Infrastructure.Resources.Strings.StartUpViewHeader;
			}

			// The static CurrentCoordinator is set only while the view models and main view are
			// created, so they can reach this coordinator during construction; it is cleared
			// straight after.
			ViewModelBase.CurrentCoordinator = this;
			this.CreateViewModels();
			this.MainView = this.CreateMainView();
			ViewModelBase.CurrentCoordinator = null;

            // Registration comes after the ID loop and view creation, so the new ID is final
            // before others can see this coordinator.
            ServiceLocator.Current.GetInstance<CoordinatorRegistry>().Register(this);

			if (this.UsedHardware != null)
			{
				// The context starts with the hardware's default options and carries the arena ID,
				// the local aggregator and this coordinator for the hardware calls that take it.
				this.UsedHardwareContext = new HardwareContext{HardwareOptions = this.UsedHardware.GetDefaultOptions(), ArenaID = this.ArenaID, LocalEventAggregator = this.LocalEventAggregator, Coordinator = this};

				// The forced call pushes defaults into every view model regardless of capture
				// state; ReadOptions then refreshes them from the same bag.
				this.SetDefaults(true);
				this.ReadOptions();
			}

			// Loads FileName over the defaults; an empty or missing file makes Open return false
			// without a message, so a new arena keeps its defaults.
			this.Open();

			// Starts the view models and syncs the zoom controls; then ArenaFileChanged announces
			// the file in use.
			this.Start();
			
			this.LocalEventAggregator.GetEvent<ArenaFileChanged>().Publish(this.FileName);
		}

		/// <summary>
		/// Sets the same field that SetupAnalogDigital resets, so the next mode change overwrites a
		/// value set here.
		/// </summary>
		public int PActualPGChannelsCount
		{
			get
			{
				return actualPGChannelsCount;
			}
			set
			{
				actualPGChannelsCount = value;
			}
		}

		#endregion

		#region Public methods

	    /// <summary>
	    /// Dictionary.Add throws ArgumentException when a view model with the same Tag is already
	    /// registered.
	    /// </summary>
	    public T RegisterViewModel<T>(T vm) where T : ViewModelBase
	    {
			this.ViewModels.Add(vm.Tag, new Tuple<ViewModelBase, List<FrameworkElement>>(vm, new List<FrameworkElement>()));
	        return vm;
	    }

        /// <summary>
        /// Looks up the view model by Tag; the dictionary indexer throws KeyNotFoundException for
        /// an unknown tag. The view is recorded on first use, and a view that is already recorded
        /// gets null back instead of the view model.
        /// </summary>
        public ViewModelBase ResolveViewModel(FrameworkElement v, int tag)
        {
            Tuple<ViewModelBase, List<FrameworkElement>> context = this.ViewModels[tag];
			if ( context != null )
			{
				foreach ( FrameworkElement o in context.Item2 )
				{
					if ( object.Equals(v, o) )
					{
						return null;
					}
				}
				context.Item2.Add(v);
				return context.Item1;
			}
            return null;
        }

		/// <summary>
		/// Returns the first registered view model of type T that passes the predicate, in
		/// dictionary order. The view is recorded once, and unlike the tag overload, the view model
		/// is returned even when the view is already recorded.
		/// </summary>
		public T ResolveViewModel<T>(FrameworkElement v, Predicate<T> reqprd) where T : ViewModelBase
		{
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;

				ViewModelBase vmb = context.Item1;
				T tvm = vmb as T;
				if (tvm != null && reqprd(tvm))
				{
					foreach (FrameworkElement o in context.Item2)
					{
						if (object.Equals(v, o))
						{
							return tvm;
						}
					}
					context.Item2.Add(v);
					return tvm;
				}
			}
			return null;
		}

		/// <summary>
		/// Accepts any view model of type T, so the first registered one of that type is returned.
		/// </summary>
		public T ResolveViewModel<T>(FrameworkElement v) where T : ViewModelBase
		{
			return this.ResolveViewModel<T>(v, (T o) => true);
		}

        /// <summary>
        /// Saves to the current FileName with a stamp, through SaveAs.
        /// </summary>
        protected bool Save()
		{
			return this.SaveAs(this.FileName);
		}

        /// <summary>
        /// Returns false for an empty name, for a failed stamp (the file is then deleted), or after
        /// showing a message for any exception; true means both the options bag and the stamp were
        /// written.
        /// </summary>
        protected bool SaveAs(string fname, bool makestamp = true)
		{
			if (string.IsNullOrWhiteSpace(fname))
			{
				return false;
			}
			// View models write their state into the options bag first, so the file holds what is
			// on screen.
			this.WriteOptions();
			// FileName changes before the write, so it keeps the new name even when saving then
			// fails.
			this.FileName = fname;
		    
            try
		    {
				// The options-set version and the device/mode name are stored in the bag; Open
				// later compares the device/mode name with UsedIniConfigName.
				this.UsedHardwareContext.HardwareOptions.SetOption("OptionsSetVersion", Constants.OptionsSetVersion);
				this.UsedHardwareContext.HardwareOptions.SetOption("OptionsLastDeviceName_Mode", this.UsedIniConfigName);

		        using (FileStream stream = File.Create(fname))
		        {
			        this.UsedHardwareContext.HardwareOptions.Save(stream);
                    stream.Close();



					// The stamp is written only after the stream is closed, by the helper
					// reopening the file; Open with checkstamp compares it with a stamp built from
					// the current hardware and mode.
					if (makestamp)
					{
						bool stampok = Helpers.WriteOwnFileStamp(fname, Helpers.GenFileStamp(Infrastructure.Resources.Strings.FileOptionsStampFormat, this.UsedHardware, (DeviceModeType)this.UsedDeviceMode));
						if (!stampok)
						{
							Helpers.DeleteFile(fname);
							return false;
						}
					}
				}
		    }
		    catch (Exception e)
		    {
			    Console.WriteLine(e.Message);
				MessageBox.Show(string.Format(Infrastructure.Resources.Strings.FileOutputSaveException, fname), Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
				return false;
		    }
			return true;
        }

        protected bool Open()
        {
            return this.Open(this.FileName);
        }

        /// <summary>
        /// Loads an options file into the hardware context and refreshes the view models. With
        /// checkstamp false, every failure returns false without a message; callers that validated
        /// the file another way use this. FileName changes only on success.
        /// </summary>
        protected bool Open(string fname, bool checkstamp = true)
        {
			if (string.IsNullOrWhiteSpace(fname))
			{
				return false;
			}
			if (!File.Exists(fname))
			{
				return false;
			}

            string optionsLastDName_Mode = "";
		    try
		    {
				// A file with no stamp and one with a different stamp get different messages; the
				// second one includes the stamp found in the file.
				if (checkstamp)
				{
					string stampF = Helpers.ReadOwnFileStamp(fname);
					string stampN = Helpers.GenFileStamp(Infrastructure.Resources.Strings.FileOptionsStampFormat, this.UsedHardware, (DeviceModeType)this.UsedDeviceMode);
					string msg = "";
					if (stampF != stampN)
					{
						if (stampF == "")
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongOptionFile), fname);
						}
						else
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongOptionsFileWithStamp), fname, stampF);
						}
						MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
						return false;
					}
				}

				using (Stream stream = File.OpenRead(fname))
				{
                    // The bag is read in full before the upgrade check, and nothing is imported
                    // when the check fails.
                    OptionBag bag = OptionBag.Open(stream);
					stream.Close();

                    if (!bag.UpgradeOptionsOk(this.UsedHardware))
                    {
						if (checkstamp)
						{
							string msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongOptionFile), fname);
							MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
						}
                        return false;
                    }

					// A file without the device/mode entry yields "***", which does not match a
					// normal config name, so such a file is refused while a device is present.
					optionsLastDName_Mode = bag.StringOptionWithDefault("OptionsLastDeviceName_Mode", "***");
					if (this.UsedDeviceInfo != null && this.UsedDeviceInfo.IsDevicePresent)
					{
						if (optionsLastDName_Mode != this.UsedIniConfigName)
						{
							if (checkstamp)
							{
								string msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongOptionFile), fname);
								MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
							}
							return false;
						}
					}

                    // Importing merges the file's options into the current bag; ReadOptions then
                    // pushes them to the view models, but it does nothing while the hardware
                    // reports a capture running or aborting.
                    this.UsedHardwareContext.HardwareOptions.ImportOptions(bag);
				    this.ReadOptions();
				}
		    }
		    catch (Exception)
			{
				if (checkstamp)
				{
					string msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongOptionFile), fname);
					MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
				}
				return false;
			}
			
			this.FileName = fname;
			return true;
        }

        /// <summary>
        /// Unless forced, it refuses while the hardware reports a capture running or aborting. The
        /// bag is replaced with a fresh default set, and each view model gets SetDefaults and then
        /// ReadOptions on that new bag.
        /// </summary>
        protected bool SetDefaults(bool forceDefaults = false)
        {
			if (!forceDefaults)
			{
				if (this.UsedHardware.IsCaptureRunning || this.UsedHardware.IsCaptureAborting)
				{
					return false;
				}
			}
			this.UsedHardwareContext.HardwareOptions = this.UsedHardware.GetDefaultOptions();
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;
				context.Item1.SetDefaults(this.UsedHardwareContext.HardwareOptions);

				context.Item1.ReadOptions(this.UsedHardwareContext.HardwareOptions);
			}
            return true;
        }

		/// <summary>
		/// Pushes the current bag into every registered view model; unless forced, it returns false
		/// during a capture or abort and changes nothing.
		/// </summary>
		protected bool ReadOptions(bool forceReadOptions = false)
		{
			if (!forceReadOptions)
			{
				if (this.UsedHardware.IsCaptureRunning || this.UsedHardware.IsCaptureAborting)
				{
					return false;
				}
			}
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;
				context.Item1.ReadOptions(this.UsedHardwareContext.HardwareOptions);
			}
			return true;
		}

		/// <summary>
		/// Pulls state from every view model into the bag, with no capture check; it always returns
		/// true.
		/// </summary>
		protected bool WriteOptions()
		{
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;
				context.Item1.WriteOptions(this.UsedHardwareContext.HardwareOptions);
			}
			return true;
		}

		/// <summary>
		/// Keys above 1000 are served by the shared OptionLists; all others come from the current
		/// hardware.
		/// </summary>
		public OptionList GetOptionList(OptionListKey olk, Object arg = null, bool forceclone=false)
		{
		    if ((int)olk > 1000)
		    {
                return OptionLists.GetOptionList(olk, arg, forceclone);
		    }
		    return this.UsedHardware.GetOptionList(olk, arg, forceclone);
		}

		/// <summary>
		/// After the view models start, a change from panel -1 to panel 0 is reported so the zoom
		/// controls match the first panel.
		/// </summary>
		protected virtual void Start()
		{
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;
				context.Item1.Start();
			}

			this.OnTabPanelChanged(-1, 0);
		}

		/// <summary>
		/// View models stop before the commands and subscriptions are removed.
		/// </summary>
		protected virtual void Stop()
		{
			foreach (KeyValuePair<int, Tuple<ViewModelBase, List<FrameworkElement>>> kvp in this.ViewModels)
			{
				Tuple<ViewModelBase, List<FrameworkElement>> context = kvp.Value;
				context.Item1.Stop();
			}
			this.DeregisterComponents();
		}

		/// <summary>
		/// Undoes the constructor's timer, command and event setup, then records FileName as
		/// RecentFileName in this config's INI section, which the constructor reads for the same
		/// section next time.
		/// </summary>
		protected virtual void DeregisterComponents()
		{
			this.baseTimer.Stop();

			GlobalCommandsProxy gp = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
			gp.CommandSaveAll.UnregisterCommand(this.commandsaveall);
			gp.CommandExit.UnregisterCommand(this.commandexit);
			gp.CommandForceExit.UnregisterCommand(this.commandforceexit);
			gp.CommandOpen.UnregisterCommand(this.commandopen);
			gp.CommandOpenLoggedData.UnregisterCommand(this.commandopenloggeddata);
			gp.CommandOpenSignals.UnregisterCommand(this.commandopensignals);
			gp.CommandSave.UnregisterCommand(this.commandsave);
			gp.CommandSaveAs.UnregisterCommand(this.commandsaveas);
			gp.CommandSaveSignalsAs.UnregisterCommand(this.commandsavesignalsas);
			gp.CommandCapture.UnregisterCommand(this.commandcapture);
			gp.CommandVibro.UnregisterCommand(this.Commandvibro);
			gp.CommandTriggerSetup.UnregisterCommand(this.commandtriggersetup);
			gp.CommandZoom.UnregisterCommand(this.commandzoom);
			gp.CommandJumpToCursor.UnregisterCommand(this.commandjumptocursor);
			gp.CommandJumpToInterpretedResult.UnregisterCommand(this.commandJumpToResult);

			this.LocalEventAggregator.GetEvent<CaptureCompleted>().Unsubscribe(this.OnCaptureCompleted);
			this.LocalEventAggregator.GetEvent<CaptureProgressChanged>().Unsubscribe(this.OnCaptureProgressChanged);
			this.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Unsubscribe(this.OnCaptureRunningChanged);
			this.LocalEventAggregator.GetEvent<CaptureTriggerBeep>().Unsubscribe(this.OnCaptureTriggerBeep);
			this.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Unsubscribe(this.OnAnalogTriggerMoved);
			this.LocalEventAggregator.GetEvent<DeviceModeChanged>().Unsubscribe(this.OnDeviceModeChanged);

			string section = this.UsedIniConfigName;
			IniConfigSource source = ServiceLocator.Current.GetInstance<IniConfigSource>();
			IConfig config = source.Configs[section];
			if (config == null)
			{
				source.AddConfig(section);
				config = source.Configs[section];
			}
			if (config != null)
			{
				config.Set("RecentFileName", this.FileName);
			}
		}

		/// <summary>
		/// The null test covers coordinators built without a device, whose commands were never
		/// created.
		/// </summary>
		public void RefreshZoomControls()
		{
			if (this.commandzoom != null)
			{
				this.commandzoom.RaiseCanExecuteChanged();
				this.commandjumptocursor.RaiseCanExecuteChanged();
			}
		}

		public void RefreshOtherCommands()
		{
			if (this.Commandvibro != null)
			{
				this.Commandvibro.RaiseCanExecuteChanged();
			}
			if (this.commandtriggersetup != null)
			{
				this.commandtriggersetup.RaiseCanExecuteChanged();
			}
		}
		/// <summary>
		/// Reset is allowed exactly when shutting down would be, that is, with no capture running
		/// or aborting.
		/// </summary>
		public virtual bool CanResetToDefaults(object o)
		{
			return this.CanShutDown(o);
		}

        /// <summary>
        /// Does nothing without a Yes from the user. SetDefaults here is not forced, so it can
        /// still refuse if the hardware is capturing.
        /// </summary>
        public virtual void ResetToDefaults(object o)
		{
			if (this.CanResetToDefaults(o))
			{
		        if (MessageBox.Show(Infrastructure.Resources.Strings.MsgBoxQuestionResetOptions2Defaults, Infrastructure.Resources.Strings.MsgBoxTitleQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				{
					return;
				}

				this.SetDefaults();
				this.ReadOptions();
				this.LocalEventAggregator.GetEvent<DeviceStatusTextChangedEvent>().Publish(Infrastructure.Resources.Strings.MessageResetToDefaultsDone);
			}
		}

        /// <summary>
        /// Uses the coordinator's own flags, not the hardware's; many file commands use this as
        /// their can-execute test.
        /// </summary>
        public virtual bool CanShutDown(object o)
		{
            return !this.IsCaptureRunning && !this.isCaptureAborting;
		}

		public virtual bool CanZoom(ZoomType zt)
		{
			if (this.CurrentZoomPanel == null)
			{
				return false;
			}
			return this.CurrentZoomPanel.CanZoom(zt);
		}
		public virtual bool CanJumpToCursor(CursorType ct)
		{
			if (this.CurrentZoomPanel == null)
			{
				return false;
			}
			return this.CurrentZoomPanel.CanJumpToCursor(ct);
		}
		/// <summary>
		/// Saves options first, then unlinks from the device, leaves the registry, and stops; Stop
		/// also writes RecentFileName.
		/// </summary>
		public virtual void ShutDown(object o)
		{
			this.Save();
			if (this.UsedDeviceInfo != null)
			{
				this.UsedDeviceInfo.UnLinkCoordinator(this.deviceInfoHandle);
			}
			ServiceLocator.Current.GetInstance<CoordinatorRegistry>().UnRegister(this);
			this.Stop();
		}

		/// <summary>
		/// Requests an abort, saves, then waits up to about five seconds for the capture thread
		/// before unlinking, unregistering and stopping like ShutDown.
		/// </summary>
		public virtual void ForceExit(object o)
		{
			this.AbortCapture();
			this.Save();
			this.ForcedAbortCapture();
			if (this.UsedDeviceInfo != null)
			{
				this.UsedDeviceInfo.UnLinkCoordinator(this.deviceInfoHandle);
			}

            ServiceLocator.Current.GetInstance<CoordinatorRegistry>().UnRegister(this);
			this.Stop();
		}

		/// <summary>
		/// Returns quietly when zooming is not possible. Afterwards the zoom command is told to
		/// re-query its can-execute state, because the panel's zoom limits may have changed.
		/// </summary>
		public virtual void Zoom(ZoomType zt, int mult)
		{
			if (!this.CanZoom(zt))
			{
				return;
			}

			this.CurrentZoomPanel.Zoom(zt, 1);
			this.commandzoom.RaiseCanExecuteChanged();
		}
		public virtual void JumpToCursor(CursorType ct)
		{
			if (!this.CanJumpToCursor(ct))
			{
				return;
			}

			this.CurrentZoomPanel.JumpToCursor(ct);
			this.commandjumptocursor.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Uses the hardware's flags, whereas CanAbortCapture and CanShutDown use the
		/// coordinator's.
		/// </summary>
		protected virtual bool CanStartCapture()
		{
			return !this.UsedHardware.IsCaptureRunning && !this.UsedHardware.IsCaptureAborting;
		
		}

		/// <summary>
		/// Returns false when a capture cannot start, or when logging is on and the user cancels
		/// the dialog or picks an empty name. Otherwise it prepares logger state, writes options,
		/// starts the hardware capture and restarts the timer.
		/// </summary>
		protected bool StartCapture()
		{
			if (!this.CanStartCapture())
			{
				return false;
			}

		    string logfilename = "";
			// Both options are unboxed directly, so each must be present in the bag as a bool.
			bool isLogging = (bool)this.UsedHardwareContext.HardwareOptions.GetOption("IsLogger");
			bool isFFTDisabled = (bool)this.UsedHardwareContext.HardwareOptions.GetOption("LogFFTDisable");
			if (isLogging)
			{
				// For example, device name "Dev1" and mode description "basic" give
				// "Dev1_BASIC.dql", offered when no LogFileName is stored yet.
				string defaultFileName = this.UsedDeviceInfo.Name + "_" + Helpers.GetModeDescription((DeviceModeType) this.UsedDeviceMode).ToUpper() + ".dql";

				// Version and device/mode name go into the bag before logging, as they do in
				// SaveAs.
				this.UsedHardwareContext.HardwareOptions.SetOption("OptionsSetVersion", Constants.OptionsSetVersion);
				this.UsedHardwareContext.HardwareOptions.SetOption("OptionsLastDeviceName_Mode", this.UsedIniConfigName);

				SaveFileDialog dlg = new SaveFileDialog();
				dlg.DefaultExt = ".dql";
				string filter = Infrastructure.Resources.Strings.FileFilterLogDescription + "(*.dql)|*.dql";
				filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterAllDescription + "(*.*)|*.*";
				dlg.Filter = filter;
				dlg.OverwritePrompt = true;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleSaveAsLogFile;

				logfilename = UsedHardwareContext.HardwareOptions.StringOption("LogFileName");
				if (!string.IsNullOrWhiteSpace(logfilename))
				{
					dlg.FileName = logfilename;
				}
				else
				{
					dlg.FileName = defaultFileName;
				}

				bool? dlgOk = dlg.ShowDialog();


				// A null dialog result counts as cancel.
				if (!(dlgOk ?? false))
				{
					return false;
				}

				logfilename = dlg.FileName;
				if (string.IsNullOrWhiteSpace(logfilename))
				{
					return false;
				}
			}

			// A null logger state is published before the new capture starts.
			this.LocalEventAggregator.GetEvent<LoggerStatusPeriodicCheckEvent>().Publish(null);

			this.WriteOptions();

			// The chosen log name is set after WriteOptions, so it is the value in the bag when
			// the capture starts.
			if (isLogging)
			{
				this.UsedHardwareContext.HardwareOptions.SetOption("LogFileName", logfilename);
			}
			this.LoggerActive = isLogging;
			this.FFTDisable = isFFTDisabled;

			this.loggerStarted = DateTime.Now;
			// Any previously opened log data is dropped, and subclasses are told through
			// OnUsedLoggerDataChanged.
			this.UsedLoggerData = null;
		    this.OnUsedLoggerDataChanged(this.UsedLoggerData);

			this.lastSentTriggerLevel = Int32.MinValue;
            // The running flag is the hardware's answer, so a failed start leaves it false even
            // though the method returns true.
            this.IsCaptureRunning = this.UsedHardware.MeasurementCapture(this.UsedHardwareContext);
			this.OnCaptureRunStateChanged(this.IsCaptureRunning, this.LoggerActive, this.FFTDisable);
			// Resets the idle countdown and the default interval before starting the timer, so
			// ticks, and with them measure swaps, resume.
			this.restTicks = RestTicksLength;
			this.baseTimer.Interval = timerIntervallSpan;
			this.baseTimer.Start();
			this.RaisePropertyChanged("ArenaIDDescription");

			return true;
		}

		protected bool CanAbortCapture()
		{
			return this.IsCaptureRunning && !this.isCaptureAborting;
		}

		/// <summary>
		/// The aborting flag takes StopCapture's result; it is cleared only in OnCaptureCompleted.
		/// </summary>
		protected bool AbortCapture()
		{
			if (!this.CanAbortCapture())
			{
				return false;
			}
            this.isCaptureAborting = this.UsedHardware.StopCapture(this.UsedHardwareContext);
			return true;
		}

		/// <summary>
		/// Polls up to 100 times at 50 ms, about 5 seconds, blocking the calling thread.
		/// StopCapture is retried while no abort is pending, and the loop ends early once the
		/// hardware's capture thread stops. It returns true either way.
		/// </summary>
		protected bool ForcedAbortCapture()
		{
			int limit = 100;
            var doContinue = this.IsCaptureRunning;
            while (doContinue && (limit > 0))
			{
                if (!this.isCaptureAborting)
				{
                    this.isCaptureAborting = this.UsedHardware.StopCapture(this.UsedHardwareContext);
				}
				System.Threading.Thread.Sleep(50);
				limit--;
                doContinue = this.UsedHardware.IsCaptureRunningThread;
			}
			return true;
		}

		/// <summary>
		/// Refused while a forced trigger is already pending on the hardware.
		/// </summary>
		protected bool CanForceTrigger()
		{
			return this.IsCaptureRunning && !this.isCaptureAborting && !this.UsedHardware.IsForceTriggerRequested;
		}
		protected bool ForceTrigger()
		{
			if (!this.CanForceTrigger())
			{
				return false;
			}

			this.UsedHardware.ForceTrigger(this.UsedHardwareContext);
			return true;
		}

		/// <summary>
		/// A null or empty name means the last LogFileName from the options. An invalid log shows a
		/// message and reloads the previous options file. A valid one freezes its decoded options
		/// on the hardware, saves them to the previous options file, and puts the log's measure
		/// through the pool.
		/// </summary>
		protected void OpenLoggedData(string fname)
		{
			string lastLogFileName = UsedHardwareContext.HardwareOptions.StringOption("LogFileName");
			string oldFileName = this.FileName;

			if (string.IsNullOrWhiteSpace(fname))
			{
				fname = lastLogFileName;
			}

			if (!string.IsNullOrWhiteSpace(fname))
			{
				// The log is read with the current device mode, hardware and options; the caller
				// has already imported the log's own options into that bag.
				this.UsedLoggerData = new LoggerData(fname, this.UsedDeviceMode, this.UsedHardware, this.UsedHardwareContext.HardwareOptions);
				if (!UsedLoggerData.LoggerDataValid())
				{
					this.UsedLoggerData = null;
					string msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongLoggerFile), fname);
					MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);

					// Options imported from the rejected log are replaced by reopening the
					// previous options file.
					this.commandopen.RaiseCanExecuteChanged();
					this.FileName = oldFileName;
					if (!string.IsNullOrWhiteSpace(this.FileName))
					{
						this.Open(this.FileName);
					}

				    this.OnUsedLoggerDataChanged(this.UsedLoggerData);
					return;
				}

				// The options in use are decoded and frozen on the hardware before the measure is
				// built.
				this.UsedHardware.DecodeOptions(this.UsedHardwareContext.HardwareOptions);
				this.UsedHardware.FrozenOptions = this.UsedHardwareContext.HardwareOptions;

				// The options bag now holds what came from the log, so SaveAs writes them into the
				// previous options file and makes it the current one again.
				this.FileName = oldFileName;
				if (!string.IsNullOrWhiteSpace(this.FileName))
				{
					this.SaveAs(this.FileName);
				}

				Measure msr = this.UsedLoggerData.GetMeasure();

				// Puts the log's measure into the back slot, like NewMeasureReady.
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.measurePool, ref lockTaken);
					if (this.usedMeasureIndex == 0)
					{
						this.measurePool[1] = msr;
					}
					else
					{
						this.measurePool[0] = msr;
					}
					this.isNewMeasureReady = true;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.measurePool);
					}
				}

				// Swaps at once instead of waiting for a timer tick; the flag is checked again
				// under the lock, as in PeriodicCheck.
				if (this.isNewMeasureReady)
				{
					bool signal = false;
					bool lockTaken2 = false;
					try
					{
						Monitor.Enter(this.measurePool, ref lockTaken2);
						if (this.isNewMeasureReady)
						{
							if (this.usedMeasureIndex == 0)
							{
								this.usedMeasureIndex = 1;
							}
							else
							{
								this.usedMeasureIndex = 0;
							}
							this.isNewMeasureReady = false;
							signal = true;
						}
					}
					finally
					{
						if (lockTaken2)
						{
							Monitor.Exit(this.measurePool);
						}
					}
					if (signal)
					{
						this.SignalNewMeasure(this.UsedMeasure);
					}
				}
			    this.OnUsedLoggerDataChanged(this.UsedLoggerData);
			}
		}

		/// <summary>
		/// Reads a signal file saved by SaveSignalsAs. The trailer at a fixed offset from the end
		/// must match the magic values, the current hardware type and device mode, the format
		/// version and a layout that fits the file. On success the buffers become a new measure
		/// that goes through the pool; otherwise a message is shown and the previous options file
		/// is reopened.
		/// </summary>
		protected void OpenSignals(string fname)
		{
			bool converted = false;
            string oldFileName = this.FileName;

			if (!string.IsNullOrWhiteSpace(fname) && File.Exists(fname))
			{
				FileInfo fi = new FileInfo(fname);
				// Files no longer than the trailer area are rejected at once.
				if (fi.Length > 280)
				{
					// The options already imported from the file are decoded and frozen on the
					// hardware before the data is read.
					object o = this.UsedHardware.GetOption(OptionKey.okHardwareType);
					this.UsedHardware.DecodeOptions(this.HardwareOptions);
					this.UsedHardware.FrozenOptions = this.HardwareOptions;

					long tmpHardwareType = 0;
					if (o != null)
					{
						tmpHardwareType = (int)o;
					}
					long actDeviceMode = this.UsedDeviceMode;

					Stream stream = File.OpenRead(fname);
					stream.Seek(-280, SeekOrigin.End);
					BinaryReader br = new BinaryReader(stream);

					long longMagic1 = br.ReadInt64();
					long longMagic2 = br.ReadInt64();
					long longMagic3 = br.ReadInt64();
					long longMagicOffsetAnalog = br.ReadInt64();
					long longMagicBufferSize = br.ReadInt64();
					long longMagicAnalogCahnnelsCount = br.ReadInt64();
					long longMagicDigitalBufferCount = br.ReadInt64();
					long longMagicDeviceMode = br.ReadInt64();
					long longMagicHardwareType = br.ReadInt64();
					long longMagicDigitalChannelCount = br.ReadInt64();
					long longMagicPGChannelCount = br.ReadInt64();
					long longMagicActFormat = br.ReadInt64();

					// Every trailer value used below is checked first, so the buffer sizes and
					// seeks come only from a file that passed SignalLayoutFits.
					if (longMagic1 == Constants.MagicSignal1 && longMagic2 == Constants.MagicSignal2 && longMagic3 == Constants.MagicSignal3
						&& longMagicHardwareType == tmpHardwareType
						&& longMagicDeviceMode == actDeviceMode
						&& longMagicActFormat == Constants.SignalFileVersion
						&& SignalLayoutFits(longMagicOffsetAnalog, longMagicBufferSize, longMagicAnalogCahnnelsCount, longMagicDigitalBufferCount, fi.Length)
					)
					{
						// Data starts right after the serialized options: all analog buffers of
						// doubles, then all digital buffers of ints, then a high/low saturation
						// pair per analog channel, then an int overrange flag per analog channel.
						stream.Seek(longMagicOffsetAnalog, SeekOrigin.Begin);

						List<double[]> ab = new List<double[]>();
						List<int[]> db = new List<int[]>();

						for (int i = 0; i < longMagicAnalogCahnnelsCount; i++)
						{
							double[] db1 = new double[longMagicBufferSize];
							for (int j = 0; j < longMagicBufferSize; j++)
							{
								db1[j] = br.ReadDouble();
							}
							ab.Add(db1);
						}

						for (int i = 0; i < longMagicDigitalBufferCount; i++)
						{
							int[] ib1 = new int[longMagicBufferSize];
							for (int j = 0; j < longMagicBufferSize; j++)
							{
								ib1[j] = br.ReadInt32();
							}
							db.Add(ib1);
						}

						// With no analog channels, the saturation and overrange arrays stay null.
						double[] sh = null;
						double[] sl = null;
						if (longMagicAnalogCahnnelsCount > 0)
						{
							sh = new double[longMagicAnalogCahnnelsCount];
							sl = new double[longMagicAnalogCahnnelsCount];
						}
						for (int i = 0; i < longMagicAnalogCahnnelsCount; i++)
						{
							double d = br.ReadDouble();
							sh[i] = d;
							d = br.ReadDouble();
							sl[i] = d;
						}

						bool[] ovr = null;
						if (longMagicAnalogCahnnelsCount > 0)
						{
							ovr = new bool[longMagicAnalogCahnnelsCount];
						}
						for (int i = 0; i < longMagicAnalogCahnnelsCount; i++)
						{
							int val = br.ReadInt32();
							ovr[i] = val != 0;
						}
						br.Close();

						converted = true;
						// The new measure has no capture options; only buffers, saturation,
						// overrange and buffer size are set.
						Measure ms = new Measure(UsedHardware, null);
						ms.AnalogBuffer = ab;
						ms.DigitalBuffer = db;
						ms.AnalogOverRange = ovr;
						ms.SaturationHigh = sh;
						ms.SaturationLow = sl;
						ms.BufferSize = (int)longMagicBufferSize;

						bool lockTaken = false;
						try
						{
							Monitor.Enter(this.measurePool, ref lockTaken);
							if (this.usedMeasureIndex == 0)
							{
								this.measurePool[1] = ms;
							}
							else
							{
								this.measurePool[0] = ms;
							}
							this.isNewMeasureReady = true;
						}
						finally
						{
							if (lockTaken)
							{
								Monitor.Exit(this.measurePool);
							}
						}

						if (this.isNewMeasureReady)
						{
							bool signal = false;
							bool lockTaken2 = false;
							try
							{
								Monitor.Enter(this.measurePool, ref lockTaken2);
								if (this.isNewMeasureReady)
								{
									if (this.usedMeasureIndex == 0)
									{
										this.usedMeasureIndex = 1;
									}
									else
									{
										this.usedMeasureIndex = 0;
									}
									this.isNewMeasureReady = false;
									signal = true;
								}
							}
							finally
							{
								if (lockTaken2)
								{
									Monitor.Exit(this.measurePool);
								}
							}
							if (signal)
							{
								this.SignalNewMeasure(this.UsedMeasure);
							}
						}
					}
					else
					{
						// The previous FileName is restored, so the message path below reopens
						// that file.
						br.Close();
						this.FileName = oldFileName;
					}
				}
				// Reached for a file that is too short or fails a trailer check; a missing file
				// gets no message at all.
				if (!converted)
				{
					string msg = string.Format(Infrastructure.Resources.Strings.MsgBoxErrorWrongSignalFile, fname);
					MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);

					if (!string.IsNullOrWhiteSpace(this.FileName))
					{
						this.Open(this.FileName);
					}
				}
			}
		}

		/// <summary>
		/// Each analog channel needs bufferSize doubles plus two saturation doubles and one int
		/// flag, so 8·bufferSize+20 bytes; each digital buffer needs 4·bufferSize. For offset 100,
		/// bufferSize 1000, 2 analog and 1 digital: 2·8020+4000 = 20040 bytes, which must fit
		/// between the offset and fileLength−280. Arithmetic overflow counts as not fitting.
		/// </summary>
		private static bool SignalLayoutFits(long offset, long bufferSize, long analogCount, long digitalCount, long fileLength)
		{
			long dataEnd = fileLength - 280;
			if (offset < 0 || offset > dataEnd || bufferSize < 0 || bufferSize > int.MaxValue || analogCount < 0 || digitalCount < 0)
			{
				return false;
			}
			try
			{
				long needed = checked(analogCount * (bufferSize * 8 + 20) + digitalCount * bufferSize * 4);
				return needed <= dataEnd - offset;
			}
			catch (OverflowException)
			{
				return false;
			}
		}

		/// <summary>
		/// Layout: serialized options, data at magicOffsetAnalog (analog doubles, digital ints,
		/// saturation pairs, overrange ints), then a trailer of 20 longs, twelve values followed by
		/// eight zeros. The caller adds the file stamp afterwards.
		/// </summary>
		protected bool SaveSignalsAs(string fname)
		{
			if (this.UsedMeasure == null)
			{
				return false;
			}

			Measure ms = this.UsedMeasure;

			Stream stream = File.Create(fname);
			ms.CaptureOptions.SetOption("OptionsSetVersion", Constants.OptionsSetVersion);
			ms.CaptureOptions.SetOption("OptionsLastDeviceName_Mode", this.UsedIniConfigName);
			ms.CaptureOptions.Save(stream);
			// The stream position after the options is where the data starts; it is recorded in
			// the trailer for OpenSignals to seek to.
			long magicOffsetAnalog = stream.Position;

            long longMagicAnalogChannelsCount = ms.AnalogChannelsCount;
            long longMagicDigitalBufferCount = ms.DigitalBuffer.Count;
			long longMagicBufferSize = ms.BufferSize;
			long longMagicDeviceMode = this.UsedDeviceMode;
			// The hardware type option is unboxed directly, so it must be a non-null int.
			long longMagicHardwareType = (int)this.UsedHardware.GetOption(OptionKey.okHardwareType);
			long longMagicDigitalChannelCount = ms.DigitalChannelsCount;
			long longMagicPGChannelCount = ms.PGChannelsCount;
			long longMagicActFormat = Constants.SignalFileVersion;

			long nullValue = 0;

			BinaryWriter bw = new BinaryWriter(stream);

			for (int i = 0; i < longMagicAnalogChannelsCount; i++)
			{
				double[] ad = ms.GetAnalogDataBuffer(i);
				for (int j = 0; j < longMagicBufferSize; j++)
				{
					bw.Write(ad[j]);
				}
			}

			for (int i = 0; i < longMagicDigitalBufferCount; i++)
			{
				int[] id = ms.GetDigitalDataBuffer(i);
				for (int j = 0; j < longMagicBufferSize; j++)
				{
					bw.Write(id[j]);
				}
			}

			for (int i = 0; i < longMagicAnalogChannelsCount; i++)
			{
				double val = ms.GetSaturationHigh(i);
				bw.Write(val);
				val = ms.GetSaturationLow(i);
				bw.Write(val);
			}

			for (int i = 0; i < longMagicAnalogChannelsCount; i++)
			{
				int val = (ms.IsOverRanged(i) ? 1 : 0);
				bw.Write(val);
			}

			bw.Write(Constants.MagicSignal1);
			bw.Write(Constants.MagicSignal2);
			bw.Write(Constants.MagicSignal3);
			bw.Write(magicOffsetAnalog);
			bw.Write(longMagicBufferSize);
			bw.Write(longMagicAnalogChannelsCount);
			bw.Write(longMagicDigitalBufferCount);
			bw.Write(longMagicDeviceMode);
			bw.Write(longMagicHardwareType);
			bw.Write(longMagicDigitalChannelCount);
			bw.Write(longMagicPGChannelCount);
			bw.Write(longMagicActFormat);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);
			bw.Write(nullValue);

			bw.Close();
		    return true;
		}

		/// <summary>
		/// Writes the analog channels from GetOrderedAnalogChannelsToWrite to a separate "-analog"
		/// file, one row per sample, and lets a subclass write a digital file. It returns true even
		/// after an IO error, which is reported only by a message box.
		/// </summary>
		protected bool SaveSignalsAsCsvTxt(string fname, string fsep)
		{
			if (this.UsedMeasure == null)
			{
				return false;
			}

            Channel[] orderedChannels = this.GetOrderedAnalogChannelsToWrite();
			Measure ms = this.UsedMeasure;
			if (ms.AnalogChannelsCount >= 1 && orderedChannels.Length > 0)
			{

				// fname must contain ".csv" or ".txt", in either case; "-analog" goes before the
				// first one found, so "data.csv" becomes "data-analog.csv".
				int dotExt = fname.IndexOf(".csv", StringComparison.OrdinalIgnoreCase);
				if (dotExt == -1)
				{
					dotExt = fname.IndexOf(".txt", StringComparison.OrdinalIgnoreCase);
				}
				string fnameAll = fname.Insert(dotExt, "-analog");
				string ha0 = Infrastructure.Resources.Strings.FileOutputHeaderX;
				// Rows are spaced by one sample period; at a SamplingRate of 1000, row 3 gets time
				// 0.0030000000 seconds, always with a dot as the decimal mark.
				double timePerSample = 1.0d / ms.SamplingRate;
				String unitt = "s";
				ha0 = string.Format(ha0, unitt);
				try
				{
					using (Stream stream = File.Create(fnameAll))
					{
						using (StreamWriter outfile = new StreamWriter(stream))
						{
							outfile.Write(ha0);
						    foreach (Channel ch in orderedChannels)
						    {
						        outfile.Write(fsep);
						        // Each header cell gets the channel, "mV", and that channel's gain
						        // and probe items from the options.
						        outfile.Write(Infrastructure.Resources.Strings.FileOutputHeaderChannel, ch, "mV", this.HardwareOptions.IntItemOption("AnalogChannelGain", (int)ch, this.UsedHardware, OptionListKey.olkChannelGain), this.HardwareOptions.IntItemOption("AnalogChannelProbe", (int)ch, this.UsedHardware, OptionListKey.olkChannelProbe));
						    }
							outfile.WriteLine();
							for (int i = 0; i < ms.BufferSize; i++)
							{
							    outfile.Write(string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0:0.0000000000}", (i*timePerSample)));
							    foreach (Channel ch in orderedChannels)
							    {
							        // Voltages use invariant culture, so the comma separator
							        // cannot clash with a decimal comma.
							        outfile.Write(string.Format(
								        CultureInfo.InvariantCulture.NumberFormat,
								        "{0}{1}",
								        fsep,
								        ms.GetVoltage((int)ch, i)
							        ));
							    }
							    outfile.WriteLine();
							}
					    	outfile.Close();
						}
					}
				}
                catch (IOException ioe)
                {
					// The low 16 bits of the HRESULT are compared with two codes that get the lock
					// message; any other IO error gets the generic save message.
					uint hrForException = (uint)Marshal.GetHRForException(ioe) & 0xFFFF;
                    if (hrForException == 0x21 || hrForException == 032)
                    {
	                    MessageBox.Show(string.Format(Infrastructure.Resources.Strings.FileOutputLockException, fnameAll, "another", "process"));
                    }
                    else
                    {
	                    MessageBox.Show(string.Format(Infrastructure.Resources.Strings.FileOutputSaveException, fnameAll));
                    }
                }
			}

		    if (this.ShallWriteDigitalCsv() )
		    {
                this.WriteDigitalCsv(fname, fsep);
            }
            
            return true;
		}

        /// <summary>
        /// The base writes no analog file, since the list is empty; subclasses return the channels
        /// in column order.
        /// </summary>
        protected virtual Channel[] GetOrderedAnalogChannelsToWrite()
        {
            return new Channel[0];
        }

        protected virtual bool ShallWriteDigitalCsv()
        {
            return false;
        }

        /// <summary>
        /// The base throws, so a subclass that returns true from ShallWriteDigitalCsv must override
        /// this.
        /// </summary>
        protected virtual void WriteDigitalCsv(string fName, string sep)
		{
			throw new InvalidOperationException("Should be implemented in apropriate coordinator");
		}

        /// <summary>
        /// Returns true once the stream is written, whatever SaveAnalogBitmap returns; the base
        /// writes nothing and leaves an empty file.
        /// </summary>
        protected bool SaveSignalsAsJpgPng(string fname, string fmt)
        {
            if (this.UsedMeasure == null)
            {
                return false;
            }

            using (Stream stream = File.Create(fname))
            {
                this.SaveAnalogBitmap(stream, fmt);
                stream.Close();
            }
            return true;
        }

        protected virtual bool SaveAnalogBitmap(Stream stream, string fmt)
        {
            return false;
        }



        #endregion

        #region PrivateMethods

        private bool SaveAllCanExecute()
		{
            return this.CanShutDown(null);
		}

		/// <summary>
		/// Saves only when no capture is running or aborting, then has both save commands re-query
		/// their state.
		/// </summary>
		private void SaveAllExecute()
		{
			if (this.CanShutDown(null))
			{
				this.Save();
			}
			this.commandsaveall.RaiseCanExecuteChanged();
        	this.commandsave.RaiseCanExecuteChanged();
		}

        private bool ExitCanExecute()
		{
            return this.CanShutDown(null);
		}

		/// <summary>
		/// After shutdown the device's module reference is cleared, when a device exists.
		/// </summary>
		private void ExitExecute()
        {
            this.ShutDown(null);
			if (this.UsedDeviceInfo != null)
			{
				this.UsedDeviceInfo.DeviceModule = null;
			}
		}

		private void ForceExitExecute()
		{
            this.ForceExit(null);
			if (this.UsedDeviceInfo != null)
			{
				this.UsedDeviceInfo.DeviceModule = null;
			}
		}

		private bool CommandOpenCanExecute()
		{
            return this.CanShutDown(null);
		}

		/// <summary>
		/// A successful Open marks the file as opened, updates the shell title through the global
		/// aggregator, and announces the new file locally.
		/// </summary>
		private void CommandOpenExecute()
		{
			if (this.CanShutDown(null))
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.DefaultExt = ".dqo";
				string filter = Infrastructure.Resources.Strings.FileFilterBinaryDescription + "(*.dqo)|*.dqo";
				filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterAllDescription + "(*.*)|*.*";
				dlg.Filter = filter;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleOpenOptions;

				bool? result = dlg.ShowDialog();

				if ((result ?? false) && this.Open(dlg.FileName))
				{
					this.FileOpened = true;
                    IEventAggregator evtAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
					evtAggregator.GetEvent<ShellViewTitleChangedEvent>().Publish(this.ArenaTitle);
					this.LocalEventAggregator.GetEvent<ArenaFileChanged>().Publish(this.FileName);
				}
			}
			this.commandopen.RaiseCanExecuteChanged();
		}

		private bool CommandOpenLoggedDataCanExecute()
		{
			return this.CanShutDown(null);
		}

		/// <summary>
		/// The chosen log must carry the log stamp for this hardware and mode. Its embedded options
		/// are imported with Open(name, false), FileName goes back to the previous file, and
		/// OpenLoggedData reads the data. Any failure ends in one message box.
		/// </summary>
		private void CommandOpenLoggedDataExecute()
		{
			if (this.CanShutDown(null))
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.DefaultExt = ".dql";
			    string filter = Infrastructure.Resources.Strings.FileFilterLogDescription + "(*.dql)|*.dql";
				filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterAllDescription + "(*.*)|*.*";
				dlg.Filter = filter;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleOpenLogFile;

				bool? result = dlg.ShowDialog();

				string oldFileName = this.FileName;
				string newFileName = dlg.FileName;
				if (result ?? false)
				{
					string stampF = Helpers.ReadOwnFileStamp(newFileName);
					string stampN = Helpers.GenFileStamp(Infrastructure.Resources.Strings.FileLogStampFormat, this.UsedHardware, (DeviceModeType)this.UsedDeviceMode);
					string msg = "";
					if (stampF == stampN)
					{
						// Open with checkstamp false loads the log's own options, then FileName is
						// put back so later saves go to the options file, not the log.
						if (this.Open(newFileName, false))
						{
							this.FileName = oldFileName;
							this.OpenLoggedData(newFileName);
						}
						else
						{
							this.FileName = oldFileName;
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongLoggerFile), newFileName);
						}
					}
					else
					{
						if (stampF == "")
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongLoggerFile), newFileName);
						}
						else
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongLogFileWithStamp), newFileName, stampF);
						}
					}
					if (msg != "")
					{
						MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
					}
				}
			}
			this.commandopen.RaiseCanExecuteChanged();
		}

		private bool CommandOpenSignalsCanExecute()
		{
			return this.CanShutDown(null);
		}

		/// <summary>
		/// Same flow as opening logged data, but with the signal stamp format and OpenSignals.
		/// </summary>
		private void CommandOpenSignalsExecute()
		{
			if (this.CanShutDown(null))
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.DefaultExt = ".dqs";
				string filter = Infrastructure.Resources.Strings.FileFilterSignalDescription + "(*.dqs)|*.dqs";
				filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterAllDescription + "(*.*)|*.*";
				dlg.Filter = filter;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleOpenLogFile;

				bool? result = dlg.ShowDialog();

				string oldFileName = this.FileName;
				string newFileName = dlg.FileName;
				if (result ?? false)
				{
					string stampF = Helpers.ReadOwnFileStamp(newFileName);
					string stampN = Helpers.GenFileStamp(Infrastructure.Resources.Strings.FileSignalStampFormat, this.UsedHardware, (DeviceModeType)this.UsedDeviceMode);
					string msg = "";
					if (stampF == stampN)
					{
						if (this.Open(newFileName, false))
						{
							this.FileName = oldFileName;
							this.OpenSignals(newFileName);
						}
						else
						{
							this.FileName = oldFileName;
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongSignalFile), newFileName);
						}
					}
					else
					{
						if (stampF == "")
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongSignalFile), newFileName);
						}
						else
						{
							msg = string.Format(Helpers.XlatExtendedString(Infrastructure.Resources.Strings.MsgBoxErrorWrongSignalFileWithStamp), newFileName, stampF);
						}
					}
					if (msg != "")
					{
						MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
					}
				}
			}
			this.commandopen.RaiseCanExecuteChanged();
		}

		private bool CommandSaveCanExecute()
		{
            return this.CanShutDown(null);
		}

		private void CommandSaveExecute()
		{
			if (this.CanShutDown(null))
			{
				this.Save();
			}
			this.commandsave.RaiseCanExecuteChanged();
		}

		private bool CommandSaveAsCanExecute()
		{
            return this.CanShutDown(null);
		}

		private void CommandSaveAsExecute()
		{
			if (this.CanShutDown(null))
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.DefaultExt = ".dqo";
				string filter = Infrastructure.Resources.Strings.FileFilterBinaryDescription + "(*.dqo)|*.dqo";
				filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterAllDescription + "(*.*)|*.*";
				dlg.Filter = filter;
                dlg.OverwritePrompt = true;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleSaveAsOptions;

				bool? result = dlg.ShowDialog();

				if ((result ?? false) && SaveAs(dlg.FileName))
				{
					this.FileOpened = true;
					IEventAggregator evtAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
					evtAggregator.GetEvent<ShellViewTitleChangedEvent>().Publish(this.ArenaTitle);
					this.LocalEventAggregator.GetEvent<ArenaFileChanged>().Publish(this.FileName);
				}
			}
			this.commandsaveas.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Needs a measure in the front slot as well as no running or aborting capture.
		/// </summary>
		private bool CommandSaveSignalsAsCanExecute()
		{
			return this.UsedMeasure != null && this.CanShutDown(null);
		}

		private void CommandSaveSignalsAsExecute()
		{
			if (this.UsedMeasure != null && this.CanShutDown( null ) )
			{
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.DefaultExt = ".dqs";
				string filter = Infrastructure.Resources.Strings.FileFilterSignalDescription + "(*.dqs)|*.dqs";
                // The 1-based filter indices are fixed: 1 signal, 2 CSV, 3 TXT, 4 JPG, 5 PNG. With
                // digital-only data, only 1 to 3 are offered; with neither, only 1.
                if (this.UsedMeasure != null && this.UsedMeasure.AnalogChannelsCount > 0)
                {
                    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionCSV + "(*.csv)|*.csv";
				    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionTXT + "(*.txt)|*.txt";
				    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionJPG + "(*.jpg)|*.jpg";
                    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionPNG + "(*.png)|*.png";
                }
                else if (this.UsedMeasure != null && this.ShallWriteDigitalCsv() )
                {
                    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionCSV + "(*.csv)|*.csv";
                    filter = filter + "|" + Infrastructure.Resources.Strings.FileFilterSignalDescriptionTXT + "(*.txt)|*.txt";
                }
				dlg.Filter = filter;
				dlg.FilterIndex = 1;
                dlg.OverwritePrompt = true;
				dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleSaveAsOptions;

				bool? result = dlg.ShowDialog();

				if (result ?? false)
				{
					int fidx = dlg.FilterIndex;
					bool saveok = false;
					switch (fidx)
					{
						case 1:
							if (this.SaveSignalsAs(dlg.FileName))
							{
								// Only the binary signal format gets a file stamp; a failed stamp
								// counts as a failed save.
								saveok = Helpers.WriteOwnFileStamp(dlg.FileName, Helpers.GenFileStamp(Infrastructure.Resources.Strings.FileSignalStampFormat, this.UsedHardware, (DeviceModeType)this.UsedDeviceMode));
							}
							break;
						case 2:
							if (this.SaveSignalsAsCsvTxt(dlg.FileName, ","))
							{
								saveok = true;
							}
							break;
						case 3:
							if (this.SaveSignalsAsCsvTxt(dlg.FileName, "\t"))
							{
								saveok = true;
							}
							break;
                        case 4:
                            if (this.SaveSignalsAsJpgPng(dlg.FileName, "JPG"))
                            {
                                saveok = true;
                            }
                            break;
                        case 5:
                            if (this.SaveSignalsAsJpgPng(dlg.FileName, "PNG"))
                            {
                                saveok = true;
                            }
                            break;
					}
					// On failure the chosen file is deleted before the message is shown.
					if (!saveok)
					{
						Helpers.DeleteFile(dlg.FileName);
						string msg = string.Format(Infrastructure.Resources.Strings.MsgBoxErrorWritingSignalFile, dlg.FileName);
						MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
					}
				}
			}
			this.commandsaveas.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// The base refuses all vibro commands, and CommandVibro does nothing; subclasses override
		/// both.
		/// </summary>
		protected virtual bool CanCommandVibro(String cp)
		{
		    return false;
		}

		protected virtual void CommandVibro(string cp)
		{
		}

		private bool CommandVibroCanExecute(object ocp)
		{
			string cp = ocp as string;
			return this.CanCommandVibro(cp);
		}

		private void CommandVibroExecute(object ocp)
		{
			string cp = ocp as string;
			if(this.CanCommandVibro(cp))
			{
				this.CommandVibro(cp);
			}
			this.Commandvibro.RaiseCanExecuteChanged();
        	this.commandcapture.RaiseCanExecuteChanged();
		}

        protected virtual bool CanRunRotorRecalculate()
        {
            return false;
        }
        
        protected virtual void RunRotorRecalculate()
        {
        }

		/// <summary>
		/// Only parameter "0" runs the rotor recalculation, and only if the subclass allows it.
		/// </summary>
		private bool CommandTriggerSetupCanExecute(object ocp)
		{
			string cp = ocp as string;
			return cp == "0" && this.CanRunRotorRecalculate();
		}

		private void CommandTriggerSetupExecute(object ocp)
		{
			string cp = ocp as string;
			if (cp == "0" && this.CanRunRotorRecalculate())
			{
				this.RunRotorRecalculate();
			}
			this.commandtriggersetup.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// The parameter must be a boxed CaptureType, since the unboxing cast throws for anything
		/// else, null included. Start, stop and force each map to their own can-check.
		/// </summary>
		private bool CommandCaptureCanExecute(object o)
		{
			CaptureType lc = (CaptureType)o;
			if (lc == CaptureType.ctStart)
			{
				return this.CanStartCapture();
			}
			if (lc == CaptureType.ctStop)
			{
				return this.CanAbortCapture();
			}
			return lc == CaptureType.ctForce && this.CanForceTrigger();
		}

		private void CommandCaptureExecute(object o)
		{
			CaptureType lc = (CaptureType)o;
			if (lc == CaptureType.ctStart && this.CanStartCapture())
			{
				this.StartCapture();
			}
			if (lc == CaptureType.ctStop && this.CanAbortCapture())
			{
				this.AbortCapture();
			}
			if (lc == CaptureType.ctForce && this.CanForceTrigger())
			{
				this.ForceTrigger();
			}
		    this.commandcapture.RaiseCanExecuteChanged();
		    this.commandsavesignalsas.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// The parameter must be a boxed ZoomType; zoom always steps by one.
		/// </summary>
		private bool CommandZoomCanExecute(object o)
		{
			ZoomType zt = (ZoomType)o;
			return this.CanZoom(zt);
		}

		private void CommandZoomExecute(object o)
		{
			ZoomType zt = (ZoomType)o;
			if (this.CanZoom(zt))
			{
				this.Zoom(zt, 1);
			}
			this.commandJumpToResult.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// The panel jumps to the result position only when it can still zoom out; the cursor
		/// request is published either way.
		/// </summary>
		private void CommandJumpToResultExecute(InterpreterToParsedResultsConverter.InterpretedResult obj)
		{
			if (obj != null)
			{
				if(this.CurrentZoomPanel != null && this.CanZoom(ZoomType.ztOut))
				{
					this.CurrentZoomPanel.JumpToPos(obj.Pos, false);
				}
				this.LocalEventAggregator.GetEvent<RequestSCursorSet>().Publish(obj.Pos);
			}
		}

		/// <summary>
		/// The parameter must be a boxed CursorType.
		/// </summary>
		private bool CommandJumpToCursorCanExecute(object o)
		{
			CursorType ct = (CursorType) o;
			return this.CanJumpToCursor(ct);
		}

		private void CommandJumpToCursorExecute(object o)
		{
			CursorType ct = (CursorType)o;
			if (this.CanJumpToCursor(ct))
			{
				this.JumpToCursor(ct);
			}
		}

		/// <summary>
		/// IsActiveChanged is raised only when the value actually changes.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return this._isactive;
			}
			set
			{
				if (this._isactive != value)
				{
					this._isactive = value;
					this.OnIsActiveChanged();
				}
			}
		}
		private bool _isactive;

		public event EventHandler IsActiveChanged;

		protected virtual void OnIsActiveChanged()
		{
			EventHandler handler = this.IsActiveChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clears both capture flags. If the logger was active, it sends a final state check,
		/// signals a null measure and asks whether to open the log file. Subscribed on the UI
		/// thread, so the message box is safe to show here.
		/// </summary>
		protected virtual void OnCaptureCompleted(object o)
		{
			bool postLogger = false;

			this.IsCaptureRunning = this.isCaptureAborting = false;
			if (this.LoggerActive)
			{
				this.SendLoggerStateCheck(null);

				this.SignalNewMeasure(null);

				postLogger = true;
			}

			this.LoggerActive = false;
			this.FFTDisable = false;
			this.OnCaptureRunStateChanged(this.IsCaptureRunning, this.LoggerActive, this.FFTDisable);

			if (postLogger)
			{
				// The text's firmware version has three parts, the device's version two or more.
				string[] version = (this.UsedDeviceInfo.Version + ".0.0").Split('.');
				string msg = string.Format(Infrastructure.Resources.Strings.MsgBoxQuestionOpenLogFile, this.UsedHardwareContext.HardwareOptions.StringOption("LogFileName"),
					this.UsedDeviceInfo.Name, version[0], version[1], version[2], Constants.LogFileVersion);
				MessageBoxResult result = MessageBox.Show(msg, Infrastructure.Resources.Strings.MsgBoxTitleQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
				if (result == MessageBoxResult.Yes)
				{
					this.OpenLoggedData(null);
				}
			}
			this.RaisePropertyChanged("ArenaIDDescription");
		}
		protected virtual void OnCaptureProgressChanged(object o)
		{
		}

		/// <summary>
		/// Runs on the UI thread, so the capture command can re-query its state directly.
		/// </summary>
		private void OnCaptureRunningChanged(object o)
		{
            this.commandcapture.RaiseCanExecuteChanged();
		}

		private void OnCaptureTriggerBeep(object o)
		{
		}

		/// <summary>
		/// Stores a measure in the back slot under the lock and flags it; it is shown only on the
		/// next swap, from PeriodicCheck or a file open. A second call before the swap replaces the
		/// first measure.
		/// </summary>
		public void NewMeasureReady(Measure msr)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.measurePool, ref lockTaken);
				if (this.usedMeasureIndex == 0)
				{
					this.measurePool[1] = msr;
				}
				else
				{
					this.measurePool[0] = msr;
				}
				this.isNewMeasureReady = true;
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.measurePool);
				}
			}
		}

		/// <summary>
		/// If a measure is flagged, it swaps the front and back slots under the lock, then signals
		/// the new front measure outside the lock. For example, with index 0, a measure stored in
		/// slot 1 makes the index 1, and UsedMeasure returns it.
		/// </summary>
		public void PeriodicCheck()
		{
			if (this.isNewMeasureReady)
			{
				bool signal = false;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.measurePool, ref lockTaken);
					if (this.isNewMeasureReady)
					{
						if (this.usedMeasureIndex == 0)
						{
							this.usedMeasureIndex = 1;
						}
						else
						{
							this.usedMeasureIndex = 0;
						}
						this.isNewMeasureReady = false;
						signal = true;
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.measurePool);
					}
				}
				if (signal)
				{
					this.SignalNewMeasure(this.UsedMeasure);
				}
			}
			this.OnPeriodicCheck();
		}

		/// <summary>
		/// The base only sends logger state checks, each more than LoggerStateCheckPeriod after the
		/// previous one.
		/// </summary>
		protected virtual void OnPeriodicCheck()
		{
            if (this.LoggerActive)
            {
                DateTime now = DateTime.Now;
				if ((now - this.loggerStarted).TotalMilliseconds > LoggerStateCheckPeriod)
				{
					this.SendLoggerStateCheck(null);
					this.loggerStarted = now;
				}
			}
		}

		protected virtual void OnCaptureRunStateChanged(bool iscptrrunning, bool logact, bool fftdisable)
		{
		}

	    protected virtual void OnUsedLoggerDataChanged( LoggerData uld )
	    {
	    }

		/// <summary>
		/// A null argument means the hardware's current logger state is fetched and published.
		/// </summary>
		public void SendLoggerStateCheck(object ob)
		{
			if (ob == null)
			{
				LoggerState ls = this.UsedHardware.GetLoggerState();
				ob = ls;
			}
			this.LocalEventAggregator.GetEvent<LoggerStatusPeriodicCheckEvent>().Publish(ob);
		}

		/// <summary>
		/// Called with each newly swapped-in measure and with null after a logged capture; the base
		/// ignores it.
		/// </summary>
		public virtual void SignalNewMeasure(Measure msr)
		{
		}

		protected virtual void SignalNewDeviceMode(DeviceModeType dmt, string dmd, int dmi, bool dei, bool aei)
		{
		}


		/// <summary>
		/// Starts the timer with a one-off interval; the next tick sets it back to the 200 ms
		/// default.
		/// </summary>
		public void SetTimerIntervall(int ms)
		{
			this.baseTimer.Interval = new TimeSpan(0, 0, 0, 0, ms);
			this.baseTimer.Start();
		}

		/// <summary>
		/// Each tick may swap in a measure and run the periodic logger checks; the idle countdown
		/// restarts while a capture runs and stops the timer once it drops below zero.
		/// </summary>
		private void BaseTimer_Tick(object sender, EventArgs e)
		{
			this.lastTicks = DateTime.Now.Ticks;

			if (this.baseTimer.Interval != timerIntervallSpan)
			{
				this.baseTimer.Interval = timerIntervallSpan;
			}

			this.PeriodicCheck();

			if (this.IsCaptureRunning)
			{
				this.restTicks = RestTicksLength;
			}
			else
			{
				this.restTicks--;
			}

			if (this.restTicks < 0)
			{
				this.baseTimer.Stop();
			}
		}

        /// <summary>
        /// Copies the current panel's zoom-area state to the zoomer, when both exist, then
        /// refreshes the zoom and jump commands.
        /// </summary>
        public virtual void OnTabPanelChanged(int oldpanel, int newpanel)
        {
			if (this.CurrentZoomPanel != null)
			{
				if (this.Zoomer != null)
				{
					this.Zoomer.ZoomAreaIsChecked = this.CurrentZoomPanel.ZoomAreaChecked();
				}
			}
			this.RefreshZoomControls();
		}



        public virtual void OnLogViewerLVChanged(int newLV)
        {
        }


		/// <summary>
		/// Only levels that differ from the last one sent reach the hardware, so repeated moves to
		/// the same level do nothing.
		/// </summary>
		private void OnAnalogTriggerMoved(AnalogTriggerMovedEventArgs args)
		{
			if (args != null)
			{
				int newTriggerLevel = args.TriggerLevel;

				if (this.lastSentTriggerLevel != newTriggerLevel)
				{
					this.lastSentTriggerLevel = newTriggerLevel;
                    this.UsedHardware.SetTriggerLevel(this.UsedHardwareContext, this.lastSentTriggerLevel);
				}
			}
		}

        /// <summary>
        /// Expects a Tuple of mode, a string and an int; any other payload is ignored. The mode is
        /// applied first so SignalNewDeviceMode sees the new enabled flags.
        /// </summary>
        private void OnDeviceModeChanged(object ob)
        {
	        Tuple<int, string, int> t = ob as Tuple<int, string, int>;
	        if (t != null)
	        {
		        DeviceModeType dmt = (DeviceModeType) t.Item1;
		        this.SetupAnalogDigital(dmt);
                this.SignalNewDeviceMode(dmt, t.Item2, t.Item3, this.digitalEnabled, this.analogEnabled);
	        }
        }

	    /// <summary>
	    /// Each mode starts from 16 digital channels, 0 PG channels and both flags off; cases set
	    /// only what differs. An unlisted mode leaves analog and digital disabled.
	    /// </summary>
	    private void SetupAnalogDigital(DeviceModeType dmt)
	    {
			this.UsedDeviceMode = (int)dmt;
			this.digitalEnabled = this.analogEnabled = false;
			this.actualDigitalChannelsCount = 16;
			this.actualPGChannelsCount = 0;
			switch ((DeviceModeType)this.UsedDeviceMode)
			{
				case DeviceModeType.dmtBasicAx2Dx16Rx1:
					this.digitalEnabled = (this.analogEnabled = true);
					break;
				case DeviceModeType.dmtBasicAx2Dx0Rx2:
					this.digitalEnabled = false;
					this.analogEnabled = true;
					break;
				case DeviceModeType.dmtStandardAx0Dx16Rx2:
					this.digitalEnabled = true;
					this.analogEnabled = false;
					break;
				case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
					this.digitalEnabled = (this.analogEnabled = true);
					this.actualPGChannelsCount = 16;
					break;
				case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
					this.digitalEnabled = (this.analogEnabled = true);
					this.actualPGChannelsCount = 8;
					break;
				case DeviceModeType.dmtBasicAx0Dx32Rx1:
					this.actualDigitalChannelsCount = 32;
					this.digitalEnabled = true;
					this.analogEnabled = false;
					break;
				case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
					this.actualDigitalChannelsCount = 32;
					this.actualPGChannelsCount = 16;
					this.digitalEnabled = true;
					this.analogEnabled = false;
					break;
				case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
					this.actualDigitalChannelsCount = 32;
					this.actualPGChannelsCount = 32;
					this.digitalEnabled = true;
					this.analogEnabled = false;
					break;
			    case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
			        this.actualDigitalChannelsCount = 0;
			        this.digitalEnabled = false;
			        this.analogEnabled = true;
			        break;
			    case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
			        this.actualDigitalChannelsCount = 0;
			        this.digitalEnabled = false;
			        this.analogEnabled = true;
			        break;
			}

			// For example, with a maximum of 32 and a mode keeping 16 digital channels, the flag
			// is true; a 32-channel mode sets it false.
			this.isDigitalChannelsHalfCount = this.maximumDigitalChannelsCount > this.actualDigitalChannelsCount;
	    }

	    /// <summary>
	    /// The base ignores general property and notification calls; subclasses override them.
	    /// </summary>
	    public virtual void GPropertyChanged(String pname)
		{
		}

		public virtual void GeneralNotification(object sender, object arg)
	    {
	    }

        public virtual void OnChannelDisplaySetChanged(ChannelDisplaySetType cdst)
        {
        }

		#endregion

	}
}
