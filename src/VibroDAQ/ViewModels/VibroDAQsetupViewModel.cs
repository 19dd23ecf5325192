/*
 * Backs the VibroDAQ setup page: it holds acquisition, sensor, rotor and session settings, and
 * most setters write the new value straight into the option store through SetOption. Some changes
 * cascade. The device mode refilters the sampling-clock list, the buffer size refilters the FFT
 * lengths, and both recompute the acquisition time and the trigger cursor. Rotor inputs feed
 * ISOcalculation, which derives per-plane disbalance values once ISOcalculationOk has checked its
 * divisors for zero. Session files in a chosen folder are listed, created, saved from the hardware
 * History and replayed into the balance view model. Coordinator events keep other view models in
 * step, and ReadOptions restores values in a dependent order.
 */
using ComponentsWPF.Device.ViewModels;
using ComponentsWPF.Device.Views;
using ComponentsWPF.Views.Windows;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Commands;
using Infrastructure.Events;
using Infrastructure.ExternalHelpers;
using Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CursorType = Infrastructure.CursorType;
using VibroDAQ.SessionFileHandles;


namespace VibroDAQ.ViewModels
{
    /// <summary>
    /// Members such as SetOption, RequestOptionsSync, RaisePropertyChanged with several names,
    /// Coordinator and the option-bag overrides come from ViewModelBase. This class supplies the
    /// VibroDAQ-specific values and rules behind them.
    /// </summary>
    public class VibroDAQsetupViewModel: ViewModelBase
    {
        /// <summary>
        /// Session handles shown to the view. The DirectoryPath setter refills it, and
        /// AddSessionExecute and HandleSessionSave append to it. Its Count seeds the proposed
        /// SessionNN name, and Start loads its last entry.
        /// </summary>
        private readonly ObservableCollection<ISessionFileHandle> sessionFiles;
        /// <summary>
        /// Kept as a DelegateCommand rather than an ICommand so the DirectoryPath setter can call
        /// RaiseCanExecuteChanged when the folder changes.
        /// </summary>
        private readonly DelegateCommand addSession;
        /// <summary>
        /// Both delegates of this RelayCommand ignore their object parameter and read coordinator
        /// state instead.
        /// </summary>
        private readonly ICommand saveSession;
        /// <summary>
        /// Has no can-execute delegate, so it stays enabled. Its parameter must be the session
        /// handle whose description was edited, because SaveDescrChangeExecute dereferences it.
        /// </summary>
        private readonly ICommand saveDescrChange;

        /// <summary>
        /// Kept as a typed command so the PreviewSession setter can refresh it.
        /// LoadSessionCanExecute only requires a non-null handle parameter.
        /// </summary>
        private readonly DelegateCommand<ISessionFileHandle> loadSession;
        private ISessionFileHandle previewSession;
        /// <summary>
        /// The folder that is scanned for .ses files and that receives new session files. It is
        /// stored under the option SessionSaveDirectory.
        /// </summary>
        private string directoryPath;

        /// <summary>
        /// Persisted as AutoLoadLastSession. Start reads it to decide whether to replay the newest
        /// session.
        /// </summary>
        private bool autoLoadSession;
        private bool autoSaveSession;

        /// <summary>
        /// tg goes unchanged to the base constructor. The commands and the session list are created
        /// before the coordinator check, so they exist even when the rest of the setup is skipped.
        /// </summary>
        public VibroDAQsetupViewModel(int tg) : base(tg)
        {
            addSession = new DelegateCommand(AddSessionExecute, AddSessionCanExecute);
            loadSession = new DelegateCommand<ISessionFileHandle>(LoadSessionExecute, LoadSessionCanExecute);
            saveDescrChange = new DelegateCommand<ISessionFileHandle>(SaveDescrChangeExecute);
            saveSession = new RelayCommand(SaveSessionExecute, SaveSessionCanExecute);
            sessionFiles = new ObservableCollection<ISessionFileHandle>();
            // Without a coordinator no lists or subscriptions exist. Most members below then fail,
            // including DeregisterComponents.
            if (Coordinator != null)
            {
                // The last argument is true only for the device-mode, sampling-rate and FFT-length
                // lists. These are the three lists whose WorkMode this class later changes.
                DeviceModeList = Coordinator.GetOptionList(OptionListKey.olkDeviceMode, null, true);
                SamplingRateList = Coordinator.GetOptionList(OptionListKey.olkSamplingRates, null, true);
                FftBufLengthList = Coordinator.GetOptionList(OptionListKey.olkFftBufLengths, null, true);
                ChannelWindowList = Coordinator.GetOptionList(OptionListKey.olkChannelWindow, null, false);
                BufferSizeList = Coordinator.GetOptionList(OptionListKey.olkBufferSize, null, false);
                ChannelGainList = Coordinator.GetOptionList(OptionListKey.olkChannelGain, null, false);
                HeadPointsList = Coordinator.GetOptionList(OptionListKey.olkHeadPoints, null, false);
                TestShiftsList = Coordinator.GetOptionList(OptionListKey.olkTestShifts, null, false);
                MassUnitsList = Coordinator.GetOptionList(OptionListKey.olkMassUnits, null, false);
                // SensorList must be assigned before the wrapper is built, because
                // CheckableSensorDBWrapper wraps that same SensorDB instance.
                SensorList = ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<SensorDB>();
                checkableSensorList = new CheckableSensorDBWrapper(SensorList);
                // Subscribing with true makes the Prism event keep a strong reference to this view
                // model. The matching Unsubscribe calls in DeregisterComponents are what release
                // it.
                Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Subscribe(OnPropertyChangeRequest, true);
                Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Subscribe(OnArenaFileChanged, true);
                Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe(OnOptionsSyncRequired, true);
                // The device-mode work mode comes from the hardware options text. The saved
                // selection is then revalidated against it.
                DeviceModeList.WorkMode = Coordinator.UsedHardware.GetOptionListWorkMode(OptionListKey.olkDeviceMode, new Tuple<string>(Coordinator.UsedDeviceInfo.OptionsText));
                DeviceModeSelectedIndex = DeviceModeList.CheckSelected(DeviceModeSelectedIndex);
                // Starts editable and with one plane, so VisibilityPlaneA is Visible and planes B
                // to D are collapsed.
                AllOptionsEnabled = true;
                PlanesCount = 1;
                // Gives the coordinator this view model's save routine, so it can ask for a forced
                // save.
                VibroDaqCoordinator.SessionSaveHandler = HandleSessionSave;
                // Checking or unchecking sensors changes whether command code 103 may run, since
                // it needs one to four checked entries, so the Commandvibro state is refreshed.
                CheckableSensorList.CollectionChanged += CheckableSensorListChanged;
            }
            // The raw disbalances start at 0. A unit change made before the first ISOcalculation
            // therefore sets DisbalanceA and DisbalanceB to 0.
            LastDisbalanceA = LastDisbalanceB = 0;
        }

        /// <summary>
        /// Undoes the subscriptions and handler made in the constructor. This assumes the
        /// coordinator was present then.
        /// </summary>
        public override void DeregisterComponents()
        {
            CheckableSensorList.CollectionChanged -= CheckableSensorListChanged;
            Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Unsubscribe(OnPropertyChangeRequest);
            Coordinator.LocalEventAggregator.GetEvent<ArenaFileChanged>().Unsubscribe(OnArenaFileChanged);
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe(OnOptionsSyncRequired);
            base.DeregisterComponents();
        }

        /// <summary>
        /// Null when Coordinator is null or is not this concrete Coordinator type.
        /// SaveSessionCanExecute and LoadSessionExecute test for that before use.
        /// </summary>
        internal Coordinator VibroDaqCoordinator => Coordinator as Coordinator;

        /// <summary>
        /// Returns the ObservableCollection itself under the IEnumerable type. A bound view still
        /// receives its collection-change notifications, while the property's type offers no Add or
        /// Remove.
        /// </summary>
        public IEnumerable<ISessionFileHandle> SessionFiles => sessionFiles;


        /// <summary>
        /// Rewrites a session file with its existing measurements and with the description edited
        /// in the view, in three steps: load, restore the description, save.
        /// </summary>
        private void SaveDescrChangeExecute(ISessionFileHandle obj)
        {
            // Load can overwrite the handle's description from the file, so the edited description
            // is kept first and put back before saving.
            var oldD = obj.Description;
            var m = obj.Load(VibroDaqCoordinator.UsedVibroDaqHardware);
            obj.Description = oldD;
            obj.Save(new List<Measure>(m));
        }

        public ICommand AddSession => addSession;

        /// <summary>
        /// Enabled only for a non-blank path naming an existing folder. It is re-queried when the
        /// DirectoryPath setter raises RaiseCanExecuteChanged.
        /// </summary>
        private bool AddSessionCanExecute()
        {
            return !string.IsNullOrWhiteSpace(DirectoryPath) && Directory.Exists(DirectoryPath);
        }
        /// <summary>
        /// Creates a session handle in DirectoryPath through VibroDaqSessionFileHandle.Touch, lists
        /// it and makes it the context's current Session. Unlike HandleSessionSave, no Save call
        /// follows here, so History is not written.
        /// </summary>
        private void AddSessionExecute()
        {
            // The proposed name follows the current list count, for example Session03 when three
            // are listed. It can collide with an existing file name.
            var proposedSessionName = string.Format("Session{0:00}", sessionFiles.Count);
            var sessionName = PromptWindowView.ShowPrompt("Session name:", proposedSessionName);
            // The assignment inside the condition replaces backslashes before the empty check, and
            // the cleaned name is what goes into the file path.
            if (!string.IsNullOrEmpty(sessionName = sessionName.Replace('\\', '_')))
            {
                // Only backslashes were replaced above, whereas HandleSessionSave also replaces
                // every invalid file-name character. For example, folder D and name Run1 give
                // D\Run1.ses.
                var fileName = string.Format("{0}\\{1}.ses", DirectoryPath, sessionName);
                // Touch receives the current DeviceMode option. It is read with the same
                // IntItemOption lookup that the DirectoryPath setter uses to filter files by
                // DevMode.
                var ctx = VibroDaqCoordinator.UsedHardwareContext;
                var sessionF = VibroDaqSessionFileHandle.Touch(fileName,
                    ctx.HardwareOptions.IntItemOption("DeviceMode", VibroDaqCoordinator.UsedVibroDaqHardware, OptionListKey.olkDeviceMode));
                sessionFiles.Add(sessionF);
                // The new handle becomes the current session, so later HandleSessionSave calls
                // test its IsDirty flag.
                VibroDaqCoordinator.UsedHardwareContext.Session = sessionF;
            }
        }




        public ICommand SaveSession => saveSession;


        /// <summary>
        /// The manual save path. Because force is false, a dirty current session is offered for
        /// overwrite, and otherwise a new file may be created.
        /// </summary>
        private void SaveSessionExecute(object obj)
        {
            HandleSessionSave(false);
        }

        private bool SaveSessionCanExecute(object obj)
        {
            if (VibroDaqCoordinator != null && VibroDaqCoordinator.UsedHardwareContext != null)
            {
                // Saving is enabled only when there is no session yet or it has unsaved changes,
                // and the first History entry exists.
                if (VibroDaqCoordinator.UsedHardwareContext.Session == null || VibroDaqCoordinator.UsedHardwareContext.Session.IsDirty)
                {
                    // Only the first History entry is tested: a History of [null, m1] leaves the
                    // command disabled. HandleSessionSave itself counts every non-null entry.
                    if (VibroDaqCoordinator.UsedHardware != null && VibroDaqCoordinator.UsedHardware.History != null && VibroDaqCoordinator.UsedHardware.History.Count>0)
                        return VibroDaqCoordinator.UsedHardware.History.ElementAt(0) != null;
                }
            }
            return false;
        }
        public ICommand SaveDescrChange => saveDescrChange;

        public ICommand LoadSession => loadSession;


        /// <summary>
        /// Runs from the LoadSession command and from Start. It switches the current session to obj
        /// before reading its measurements, then rebuilds the balance view's measurement list from
        /// them.
        /// </summary>
        private void LoadSessionExecute(ISessionFileHandle obj)
        {
            if (VibroDaqCoordinator != null && VibroDaqCoordinator.UsedVibroDaqHardware != null)
            {
                // Offers to save the current session before switching, so unsaved measurements are
                // not dropped.
                HandleSessionSave(false);
                VibroDaqCoordinator.UsedHardwareContext.Session = obj;
            }


            // Load receives the VibroDAQ hardware and returns the stored measurements in file
            // order. The index i below is each one's position in that order.
            var measureList = obj.Load(VibroDaqCoordinator.UsedVibroDaqHardware);

            var balv = VibroDaqCoordinator.mBalanceViewModel;
            // Clears the balance view before the replay, so the loaded measurements do not follow
            // rows left over from the previous session.
            balv.ClearVibroSession(false);
            // Each stored measurement is replayed as a capture. Result rows are skipped so the
            // next measurement lands on a measurement row.
            for (var i = 0; i < measureList.Count; i++)
            {
                // Each measurement is bracketed by StartingCapture and StoppingCapture. In
                // between, it is handed to the hardware together with its index and the hardware
                // context.
                balv.StartingCapture();
                Coordinator.UsedHardware.AddMeasurementFromSession(i, measureList[i], Coordinator.UsedHardwareContext);
                balv.StoppingCapture();
                balv.GoNext();
                if (balv.MeasurementList[balv.SelectedRowIndex].IsResult)
                    balv.GoNext();
            }
        }

        /// <summary>
        /// Both calls inside this class pass false. A true value can only arrive through
        /// VibroDaqCoordinator.SessionSaveHandler, which the constructor sets.
        /// </summary>
        private void HandleSessionSave(bool force)
        {
            // Three cases are handled. A dirty current session asks whether to overwrite it. A
            // forced save always creates a new file. When no session exists, a new file is created
            // only if History holds at least one non-null measurement.
            if (VibroDaqCoordinator.UsedHardwareContext.Session != null &&
                    VibroDaqCoordinator.UsedHardwareContext.Session.IsDirty &&
                    !force)
            {
                // A modal Yes/No box owned by the main window. On Yes, the whole History is
                // written over the current session file.
                var mr = MessageBox.Show(Application.Current.MainWindow,"Save session curent?","",MessageBoxButton.YesNo);
                if (mr == MessageBoxResult.Yes)
                {
                    VibroDaqCoordinator.UsedHardwareContext.Session.Save(VibroDaqCoordinator.UsedHardware.History);
                }
                // The dirty flag is cleared even when the user answers No, so the question is not
                // asked again.
                VibroDaqCoordinator.UsedHardwareContext.Session.IsDirty = false;
            }
            else
            {
                // When not forced, a clean current session also lands here, so with measurements
                // in History the user is asked for a new session name. The Sum counts non-null
                // entries: History [m1, null, m2] gives 2.
                if (VibroDaqCoordinator.UsedHardware.History.Sum(m => m == null ? 0 : 1) > 0)
                {
                    var proposedSessionName = string.Format("Session{0:00}", sessionFiles.Count);
                    var sessionName = PromptWindowView.ShowPrompt("Session name:", proposedSessionName);
                    // Backslashes are replaced so the name cannot reach into subfolders. A
                    // cancelled prompt returns null and saves nothing.
                    if (force || !string.IsNullOrEmpty(sessionName = sessionName?.Replace('\\', '_')))
                    {
                        // A forced save ignores the name from the prompt and uses a timestamped
                        // name. Characters a file name can't hold (the date's '/') become '_'.
                        if (force)
                            sessionName = string.Format("Shutdown AutoSave {0}", DateTime.Now);
                        // Also covers names typed at the prompt, so characters such as ':' or '*'
                        // entered there become '_' before the path is built.
                        foreach (var c in Path.GetInvalidFileNameChars())
                            sessionName = sessionName.Replace(c, '_');
                        var fileName = string.Format("{0}\\{1}.ses", DirectoryPath, sessionName);

                        var devmode = Coordinator.HardwareOptions.IntItemOption("DeviceMode", VibroDaqCoordinator.UsedVibroDaqHardware, OptionListKey.olkDeviceMode);

                        // Unlike AddSessionExecute, the new handle is saved at once with the full
                        // History, then listed and made the current session.
                        var sessionF = VibroDaqSessionFileHandle.Touch(fileName, devmode);
                        sessionF.Save(VibroDaqCoordinator.UsedHardware.History);
                        sessionFiles.Add(sessionF);
                        VibroDaqCoordinator.UsedHardwareContext.Session = sessionF;
                    }
                }
            }
        }
        /// <summary>
        /// The PreviewSession setter raises this command's CanExecuteChanged, so availability is
        /// re-checked whenever the preview selection changes.
        /// </summary>
        private bool LoadSessionCanExecute(ISessionFileHandle arg)
        {
            return arg != null;
        }

        /// <summary>
        /// Raises notification and refreshes the load command only when a different handle is
        /// assigned. Assigning the same handle does nothing.
        /// </summary>
        public ISessionFileHandle PreviewSession
        {
            get { return previewSession; }
            set
            {
                if (previewSession != value)
                {
                    previewSession = value;
                    RaisePropertyChanged("PreviewSession");
                    loadSession.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Has no equality check. Assigning the same folder again rescans it, stores the option and
        /// raises change notification each time.
        /// </summary>
        public string DirectoryPath
        {
            get { return directoryPath; }
            set
            {
                directoryPath = value;
                if (!String.IsNullOrWhiteSpace(directoryPath) && Directory.Exists(directoryPath))
                {
                    // Any existing folder replaces the list with its sessions, ordered oldest
                    // first. An empty or missing path keeps the old list but is still stored as
                    // the option.
                    sessionFiles.Clear();
                    var ctx = VibroDaqCoordinator.UsedHardwareContext;
                    var devMode = ctx.HardwareOptions.IntItemOption("DeviceMode", VibroDaqCoordinator.UsedVibroDaqHardware, OptionListKey.olkDeviceMode);
                    // Only .ses files directly in the folder are considered. Subfolders are not
                    // searched.
                    var fileNames = Directory.EnumerateFiles(directoryPath, "*.ses", SearchOption.TopDirectoryOnly);
                    // Each file is opened to read its Device, DevMode, Date and Time. Only files
                    // with Device "VibroDAQ" and a DevMode equal to the current mode are kept.
                    // They are sorted by Date and Time joined with a space and parsed by
                    // DateTime.Parse under the current culture.
                    var vds = fileNames
                        .Select(path => new {path, fh = VibroDaqSessionFileHandle.Open(path)})
                        .Where(a => a.fh.Device == "VibroDAQ" && a.fh.DevMode == devMode)
                        .OrderBy(a => DateTime.Parse(a.fh.Date + " " + a.fh.Time))
                        .Select(a => a.fh);
                    foreach (var session in vds)
                        sessionFiles.Add(session);
                }
                // Refreshed on every assignment, so an empty or missing folder disables
                // AddSession.
                addSession.RaiseCanExecuteChanged();
                SetOption("SessionSaveDirectory", directoryPath);
                RaisePropertyChanged("DirectoryPath");
            }
        }

        /// <summary>
        /// Stored under AutoLoadLastSession, a key that differs from the property name. ReadOptions
        /// and WriteOptions use that same key.
        /// </summary>
        public bool AutoLoadSession
        {
            get { return autoLoadSession; }
            set
            {
                if (autoLoadSession != value)
                {
                    autoLoadSession = value;
                    RaisePropertyChanged("AutoLoadSession");
                    SetOption("AutoLoadLastSession", autoLoadSession);
                }
            }
        }

        /// <summary>
        /// Persisted under AutoSaveSession, both through SetOption on change and again in
        /// WriteOptions.
        /// </summary>
        public bool AutoSaveSession
        {
            get { return autoSaveSession; }
            set
            {
                if (autoSaveSession != value)
                {
                    autoSaveSession = value;
                    RaisePropertyChanged("AutoSaveSession");
                    SetOption("AutoSaveSession", autoSaveSession);
                }
            }
        }

        private CheckableSensorWrapper selectedSensor;
        private readonly CheckableSensorDBWrapper checkableSensorList;
        /// <summary>
        /// Stays false outside OnPropertyChangeRequest. The MassTest setter reads it to decide
        /// whether to publish.
        /// </summary>
        bool PropertyChangeRequestActive;

        /// <summary>
        /// Command codes 101 and 102 need a non-null selection and a non-empty SensorList, and both
        /// act on SelectedSensor.Sensor.
        /// </summary>
        public CheckableSensorWrapper SelectedSensor
        {
            get { return selectedSensor; }
            set
            {
                if (selectedSensor != value)
                {
                    selectedSensor = value;
                    RaisePropertyChanged("SelectedSensor");
                }
                // Refreshes command availability on every assignment, including when the value is
                // unchanged.
                if (Coordinator != null) Coordinator.Commandvibro.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Assigned once in the constructor from the SensorDB instance resolved there, and left
        /// null when no coordinator was available. Command code 103 reads its IsSelected flags by
        /// position.
        /// </summary>
        public CheckableSensorDBWrapper CheckableSensorList
        {
            get { return checkableSensorList; }
        }

        
        private SensorDB _sensorlist;

        /// <summary>
        /// Sent along with the trigger cursor position in SetupCursorT. It raises no change
        /// notification.
        /// </summary>
        public CursorGroup UsedCursorGroup { get; set; }

        /// <summary>
        /// The SensorA to SensorD index properties and commands 101 and 102 resolve against this
        /// list. CheckableSensorList keeps wrapping the instance assigned in the constructor.
        /// </summary>
        public SensorDB SensorList
        {
            get { return _sensorlist; }
            set { _sensorlist = value; RaisePropertyChanged("SensorList");  }
        }

        private OptionList _devicemodelist;
        /// <summary>
        /// The nine option lists are assigned only in the constructor. Each *SelectedIndex property
        /// below is a position in one of them, and several setters read items back by that
        /// position.
        /// </summary>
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
        private OptionList _fftbuflengthlist;
        public OptionList FftBufLengthList
        {
            get { return _fftbuflengthlist; }
            private set { _fftbuflengthlist = value; RaisePropertyChanged("FftBufLengthList"); }
        }
        private OptionList _buffersizelist;
        public OptionList BufferSizeList
        {
            get { return _buffersizelist; }
            private set { _buffersizelist = value; RaisePropertyChanged("BufferSizeList"); }
        }

        private OptionList _channelgainlist;
        public OptionList ChannelGainList
        {
            get { return _channelgainlist; }
            private set { _channelgainlist = value; RaisePropertyChanged("ChannelGainList"); }
        }
        private OptionList _headpointslist;
        public OptionList HeadPointsList
        {
            get { return _headpointslist; }
            private set { _headpointslist = value; RaisePropertyChanged("HeadPointsList"); }
        }
        private OptionList _testshiftslist;
        public OptionList TestShiftsList
        {
            get { return _testshiftslist; }
            private set { _testshiftslist = value; RaisePropertyChanged("TestShiftsList"); }
        }
        private OptionList _massunitslist;
        public OptionList MassUnitsList
        {
            get { return _massunitslist; }
            private set { _massunitslist = value; RaisePropertyChanged("MassUnitsList"); }
        }

        private OptionList _channelwindowlist;
        public OptionList ChannelWindowList
        {
            get { return _channelwindowlist; }
            private set { _channelwindowlist = value; RaisePropertyChanged("ChannelWindowList"); }
        }
        private int _sensoraselectedindex;
        /// <summary>
        /// The position in SensorList for slot A. A change is stored as option SensorA and
        /// published on VibroOptionChanged as ("SensorA", index). Command 102 treats a negative
        /// index as an empty slot.
        /// </summary>
        public int SensorASelectedIndex
        {
            get { return _sensoraselectedindex; }
            set
            {
                if (_sensoraselectedindex != value)
                {
                    _sensoraselectedindex = value;
                    RaisePropertyChanged("SensorASelectedIndex");
                    SetOption("SensorA", SensorASelectedIndex);
                    SensorChanged("SensorA", SensorASelectedIndex);
                }
            }
        }
        private int _sensorbselectedindex;
        /// <summary>
        /// Same pattern as slot A, under the option and event key SensorB.
        /// </summary>
        public int SensorBSelectedIndex
        {
            get { return _sensorbselectedindex; }
            set
            {
                if (_sensorbselectedindex != value)
                {
                    _sensorbselectedindex = value;
                    RaisePropertyChanged("SensorBSelectedIndex");
                    SetOption("SensorB", SensorBSelectedIndex);
                    SensorChanged("SensorB", SensorBSelectedIndex);
                }
            }
        }

        PlaceType selectedPlaceTypeValue;

        /// <summary>
        /// The enum value goes into the option store before change notification is raised.
        /// ReadOptions casts the stored object back to PlaceType.
        /// </summary>
        public PlaceType SelectedPlaceTypeValue
        {
            get { return selectedPlaceTypeValue; }
            set
            {
                if (selectedPlaceTypeValue != value)
                {
                    selectedPlaceTypeValue = value;
                    SetOption("PlaceType", selectedPlaceTypeValue);
                    RaisePropertyChanged("SelectedPlaceTypeValue");
                }
            }
        }


        private int _sensorcselectedindex;
        /// <summary>
        /// Same pattern as slot A, under the option and event key SensorC.
        /// </summary>
        public int SensorCSelectedIndex
        {
            get { return _sensorcselectedindex; }
            set
            {
                if (_sensorcselectedindex != value)
                {
                    _sensorcselectedindex = value;
                    RaisePropertyChanged("SensorCSelectedIndex");
                    SetOption("SensorC", SensorCSelectedIndex);
                    SensorChanged("SensorC", SensorCSelectedIndex);
                }
            }
        }

        private int _sensordselectedindex;
        /// <summary>
        /// Same pattern as slot A, under the option and event key SensorD.
        /// </summary>
        public int SensorDSelectedIndex
        {
            get { return _sensordselectedindex; }
            set
            {
                if (_sensordselectedindex != value)
                {
                    _sensordselectedindex = value;
                    RaisePropertyChanged("SensorDSelectedIndex");
                    SetOption("SensorD", SensorDSelectedIndex);
                    SensorChanged("SensorD", SensorDSelectedIndex);
                }
            }
        }

        private int _devicemodeselectedindex;
        /// <summary>
        /// Order matters here. The acquisition time is recomputed first, since TriAxial and
        /// HiPrecDual double it, and the option is stored next. SetupDependencies then refilters
        /// the sampling clocks, which may change SamplingRateSelectedIndex and recompute the time
        /// again.
        /// </summary>
        public int DeviceModeSelectedIndex
        {
            get { return _devicemodeselectedindex; }
            set
            {
                if (_devicemodeselectedindex != value)
                {
                    _devicemodeselectedindex = value;
                    RaisePropertyChanged("DeviceModeSelectedIndex");
                    CalcAcquisitionTime();
                    SetOption("DeviceMode", DeviceModeSelectedIndex);
                    SetupDependencies("DeviceModeSelectedIndex");
                }
            }
        }
        private int _samplingrateselectedindex;
        /// <summary>
        /// The name passed to RequestOptionsSync matches a case in OnOptionsSyncRequired, where
        /// other view models re-read the SamplingClock option.
        /// </summary>
        public int SamplingRateSelectedIndex
        {
            get { return _samplingrateselectedindex; }
            set
            {
                if (_samplingrateselectedindex != value)
                {
                    _samplingrateselectedindex = value;
                    RaisePropertyChanged("SamplingRateSelectedIndex");
                    CalcAcquisitionTime();
                    SetOption("SamplingClock", SamplingRateSelectedIndex);
                    RequestOptionsSync("SamplingRateSelectedIndex");
                }
            }
        }
        private int _fftbuflengthselectedindex;
        /// <summary>
        /// The option FftBufferSize holds this list position, not a length in samples. SetDefaults
        /// uses 0, the first entry.
        /// </summary>
        public int FftBufLengthSelectedIndex
        {
            get { return _fftbuflengthselectedindex; }
            set
            {
                if (_fftbuflengthselectedindex != value)
                {
                    _fftbuflengthselectedindex = value;
                    RaisePropertyChanged("FftBufLengthSelectedIndex");
                    SetOption("FftBufferSize", FftBufLengthSelectedIndex);
                    RequestOptionsSync("FftBufLengthSelectedIndex");
                }
            }
        }
        private int _buffersizeselectedindex;
        /// <summary>
        /// Converts the position to a sample count through the item's integer payload and assigns
        /// BufferSize first. The FFT work mode and acquisition time are therefore updated before
        /// the index itself is stored.
        /// </summary>
        public int BufferSizeSelectedIndex
        {
            get { return _buffersizeselectedindex; }
            set
            {
                if (_buffersizeselectedindex != value)
                {
                    _buffersizeselectedindex = value;
                    RaisePropertyChanged("BufferSizeSelectedIndex");
                    BufferSize = BufferSizeList[BufferSizeSelectedIndex].GetIntPayload();
                    SetOption("BufferSizeIndex", BufferSizeSelectedIndex);
                }
            }
        }
        private int _channelwindowselectedindex;
        public int ChannelWindowSelectedIndex
        {
            get { return _channelwindowselectedindex; }
            set
            {
                if (_channelwindowselectedindex != value)
                {
                    _channelwindowselectedindex = value;
                    RaisePropertyChanged("ChannelWindowSelectedIndex");
                    // One window setting is applied to both analog channels.
                    SetOption("AnalogFftWindow", 0, ChannelWindowSelectedIndex);
                    SetOption("AnalogFftWindow", 1, ChannelWindowSelectedIndex);
                    RequestOptionsSync("ChannelWindowSelectedIndex");
                }
            }
        }
        private int _channelgainaselectedindex;
        /// <summary>
        /// Channel A is entry 0 of the per-channel AnalogChannelGain option. Both gain setters send
        /// the same sync key, and receivers re-read both channels for it.
        /// </summary>
        public int ChannelGainASelectedIndex
        {
            get { return _channelgainaselectedindex; }
            set
            {
                if (_channelgainaselectedindex != value)
                {
                    _channelgainaselectedindex = value;
                    RaisePropertyChanged("ChannelGainASelectedIndex");
                    SetOption("AnalogChannelGain", 0, ChannelGainASelectedIndex);
                    RequestOptionsSync("ChannelGainSelectedIndex");
                }
            }
        }

        private int _channelgainbselectedindex;
        public int ChannelGainBSelectedIndex
        {
            get { return _channelgainbselectedindex; }
            set
            {
                if (_channelgainbselectedindex != value)
                {
                    _channelgainbselectedindex = value;
                    RaisePropertyChanged("ChannelGainBSelectedIndex");
                    SetOption("AnalogChannelGain", 1, ChannelGainBSelectedIndex);
                    RequestOptionsSync("ChannelGainSelectedIndex");
                }
            }
        }

        private int _masstestmassunitsselectedindex;

        /// <summary>
        /// A unit change keeps the entered number and re-normalizes it with the new unit, so a
        /// MassTest of 5 now means 5 of the new unit. This path stores NormalizedMass without the
        /// limit that the MassTest setter applies.
        /// </summary>
        public int MassTestMassUnitsSelectedIndex
        {
            get { return _masstestmassunitsselectedindex; }
            set
            {
                if (_masstestmassunitsselectedindex != value)
                {
                    _masstestmassunitsselectedindex = value;
                    RaisePropertyChanged("MassTestMassUnitsSelectedIndex");
                    SetOption("MassTest",Helpers.NormalizedMass(MassTest, MassTestMassUnitsSelectedIndex, MassUnitsList));
                }
            }
        }

        int _headpointsselectedindex;
        public int HeadPointsSelectedIndex
        {
            get { return _headpointsselectedindex; }
            set
            {
                if (_headpointsselectedindex != value)
                {
                    _headpointsselectedindex = value;
                    RaisePropertyChanged("HeadPointsSelectedIndex");
                    SetOption("HeadPoints", HeadPointsSelectedIndex);
                }
                // Published even when the index is unchanged, so listeners get the head-points
                // value on every assignment.
                MassPointsChanged();
            }
        }

        private int _testshiftsselectedindex;
        /// <summary>
        /// Stored under the singular key TestShift.
        /// </summary>
        public int TestShiftsSelectedIndex
        {
            get { return _testshiftsselectedindex; }
            set
            {
                if (_testshiftsselectedindex != value)
                {
                    _testshiftsselectedindex = value;
                    RaisePropertyChanged("TestShiftsSelectedIndex");
                    SetOption("TestShift", TestShiftsSelectedIndex);
                }
            }
        }

        RotorClass selectedRotorClass;
        /// <summary>
        /// Its Value() is the class factor in ISOcalculation's reference imbalance. Changing it
        /// does not rerun the calculation here.
        /// </summary>
        public RotorClass SelectedRotorClass
        {
            get { return selectedRotorClass; }
            set
            {
                if (selectedRotorClass != value)
                {
                    selectedRotorClass = value;
                    SetOption("RotorClass", selectedRotorClass);
                    RaisePropertyChanged("SelectedRotorClass"); }
            }
        }

        RotorType selectedRotorType;
        /// <summary>
        /// A new type re-enables the matching input fields through SetupRecalculation and notifies
        /// the five image-visibility properties that depend on it. ISOcalculation is not rerun
        /// here.
        /// </summary>
        public RotorType SelectedRotorType
        {
            get { return selectedRotorType; }
            set
            {
                if (selectedRotorType != value)
                {
                    selectedRotorType = value;
                    SetOption("RotorType", value);
                    SetupRecalculation();
                    RaisePropertyChanged("SelectedRotorType", "ImgRotorTypeBVisible", "ImgRotorNoneVisible", "ImgRotorTypeAVisible", "ImgRotorType1PVisible", "ImgRotorTypeCVisible");
                }
            }
        }

        RotorDisbalance selectedRotorDisbalance;

        /// <summary>
        /// Value() supplies the unit factor used both here and at the end of ISOcalculation. For
        /// example, LastDisbalanceA 2 with a factor of 1000 gives DisbalanceA 2000.
        /// </summary>
        public RotorDisbalance SelectedRotorDisbalance
        {
            get { return selectedRotorDisbalance; }
            set
            {
                if (selectedRotorDisbalance != value)
                {
                    selectedRotorDisbalance = value;
                    SetOption("RotorDisbalance", selectedRotorDisbalance);
                    RaisePropertyChanged("SelectedRotorDisbalance");
                    // Rescales from the unscaled values saved by ISOcalculation, not from the
                    // current DisbalanceA. Multiplying the current value would compound the factor
                    // on every unit change.
                    DisbalanceA = LastDisbalanceA * selectedRotorDisbalance.Value();
                    DisbalanceB = LastDisbalanceB * selectedRotorDisbalance.Value();
                }
            }
        }

        string _deviceheadermodedescription;

        /// <summary>
        /// A plain notifying property. It is not written to the option store.
        /// </summary>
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

        int _planescount;

        /// <summary>
        /// Each plane's visibility is derived from this count. A count of 2 shows planes A and B
        /// and collapses C and D, and 0 collapses all four.
        /// </summary>
        public int PlanesCount
        {
            get { return _planescount; }
            set
            {
                if (_planescount != value)
                {
                    _planescount = value;
                    RaisePropertyChanged("PlanesCount", "VisibilityPlaneA", "VisibilityPlaneB", "VisibilityPlaneC", "VisibilityPlaneD");
                }
            }
        }

        public Visibility VisibilityPlaneA
        {
            get { return _planescount < 1 ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility VisibilityPlaneB
        {
            get { return _planescount < 2 ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility VisibilityPlaneC
        {
            get { return _planescount < 3 ? Visibility.Collapsed : Visibility.Visible; }
        }
        public Visibility VisibilityPlaneD
        {
            get { return _planescount < 4 ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Derived from the ST flags rather than stored. WriteOptions persists the derived number,
        /// and ReadOptions sets it back through the switch below. For example, ST1 and ST3 both
        /// true report 1.
        /// </summary>
        public int SpeedTolerance
        {
            get
            {
                // Reports 4 when none of ST0–ST3 is set, even if ST4 is false.
                return ST0 ? 0 : ST1 ? 1 : ST2 ? 2 : ST3 ? 3 : 4;
            }
            set
            {
                // Only setting a flag to true is handled. Flags that were already set stay true,
                // and the getter reports the lowest one that is set. Values outside 0–4 are
                // ignored.
                if (SpeedTolerance != value)
                    switch (value)
                    {
                        case 0:
                            ST0 = true;
                            break;
                        case 1:
                            ST1 = true;
                            break;
                        case 2:
                            ST2 = true;
                            break;
                        case 3:
                            ST3 = true;
                            break;
                        case 4:
                            ST4 = true;
                            break;
                    }
            }
        }

        bool _st0;

        /// <summary>
        /// Each ST flag stores its own number under SpeedTolerance only when it turns true. Turning
        /// a flag off leaves the stored option unchanged.
        /// </summary>
        public bool ST0
        {
            get { return _st0; }
            set
            {
                if (_st0 != value)
                {
                    _st0 = value;
                    RaisePropertyChanged("ST0");
                    if (_st0) SetOption("SpeedTolerance", 0);
                }
            }
        }

        bool _st1;

        public bool ST1
        {
            get { return _st1; }
            set
            {
                if (_st1 != value)
                {
                    _st1 = value;
                    RaisePropertyChanged("ST1");
                    if (_st1) SetOption("SpeedTolerance", 1);
                    
                }
            }
        }

        bool _st2;

        public bool ST2
        {
            get { return _st2; }
            set
            {
                if (_st2 != value)
                {
                    _st2 = value;
                    RaisePropertyChanged("ST2");
                    if (_st2) SetOption("SpeedTolerance", 2);
                }
            }
        }

        bool _st3;

        public bool ST3
        {
            get { return _st3; }
            set
            {
                if (_st3 != value)
                {
                    _st3 = value;
                    RaisePropertyChanged("ST3");
                    if (_st3) SetOption("SpeedTolerance", 3);
                }
            }
        }

        bool _st4;

        public bool ST4
        {
            get { return _st4; }
            set
            {
                if (_st4 != value)
                {
                    _st4 = value;
                    RaisePropertyChanged("ST4");
                    if (_st4) SetOption("SpeedTolerance", 4);  
                }
            }
        }

        int _buffermaxsize;

        /// <summary>
        /// A plain notifying property. This class does not write it to the option store.
        /// </summary>
        public int BufferMaxSize
        {
            get { return _buffermaxsize; }
            set { if (_buffermaxsize != value) { _buffermaxsize = value; RaisePropertyChanged("BufferMaxSize"); } }
        }

        string _acquisitionTime;

        /// <summary>
        /// Text built by CalcAcquisitionTime: a rounded number, a space, a unit prefix and "s", or
        /// "?" when no time can be computed.
        /// </summary>
        public string AcquisitionTime
        {
            get { return _acquisitionTime; }
            set { if (_acquisitionTime != value) { _acquisitionTime = value; RaisePropertyChanged("AcquisitionTime"); } }
        }


        int _buffersize;

        /// <summary>
        /// Holds the sample count itself, while BufferSizeSelectedIndex holds its list position. A
        /// request of 300 stores 512, and both the BufferSize option and the acquisition time then
        /// use 512.
        /// </summary>
        public int BufferSize
        {
            get { return _buffersize; }
            set
            {
                if (_buffersize != value)
                {
                    _buffersize = value;
                    // The buffer is never smaller than 512 samples. The clamped value, not the
                    // requested one, is stored and used for the FFT work mode.
                    if (_buffersize < 512) _buffersize = 512;
                    if (Coordinator != null && Coordinator.UsedHardware != null)
                    {
                        var fftwm = Coordinator.UsedHardware.GetOptionListWorkMode(OptionListKey.olkFftBufLengths, BufferSize);
                        FftBufLengthList.WorkMode = fftwm;
                        RequestOptionsSync(string.Format("WM1_{0}", fftwm));
                        // A new buffer size can shrink the allowed FFT lengths, so the FFT
                        // selection is moved down to a valid entry.
                        FftBufLengthSelectedIndex = FftBufLengthList.CheckSelectedDown(FftBufLengthSelectedIndex);
                    }
                    SetOption("BufferSize", BufferSize);
                    CalcAcquisitionTime();
                    RaisePropertyChanged("BufferSize");
                }
            }
        }


        bool _alloptionsenabled;

        /// <summary>
        /// Set to true in the constructor. No setter in this class turns it off.
        /// </summary>
        public bool AllOptionsEnabled
        {
            get { return _alloptionsenabled; }
            set { if (_alloptionsenabled != value) { _alloptionsenabled = value; RaisePropertyChanged("AllOptionsEnabled"); } }
        }

        bool _beepontrigger;
        /// <summary>
        /// Stored under BeepOnTrigger on change and written again by WriteOptions.
        /// </summary>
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

        string _arenafilename;

        /// <summary>
        /// Updated from the ArenaFileChanged event. It is not written to the option store.
        /// </summary>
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

        double _masstest;

        /// <summary>
        /// Outside OnPropertyChangeRequest, the publish step reads Coordinator, so assigning a new
        /// mass needs a coordinator.
        /// </summary>
        public double MassTest
        {
            get { return _masstest; }
            set
            {
                if (_masstest != value)
                {
                    // Stored in the option store in normalized units, under the key "MassTest"
                    // that the hardware reads, and with the limit applied. The displayed MassTest
                    // keeps the value as entered.
                    var normalizedMass = Helpers.LimitedNormalizedMass(value, MassTestMassUnitsSelectedIndex, MassUnitsList);
                    SetOption("MassTest", normalizedMass);
                    _masstest = value;
                    RaisePropertyChanged("MassTest");
                    // Publishes the normalized mass so other views stay in step, unless this
                    // change is itself the result of such a request.
                    if (!PropertyChangeRequestActive)
                        Coordinator.LocalEventAggregator.GetEvent<PropertyChangeRequest>().Publish(new Tuple<string,object>("MassTest", normalizedMass));
                }
            }
        }

        /// <summary>
        /// Starts at 1, so the value satisfies the setter's rule before ReadOptions runs.
        /// </summary>
        int vectorSplitCount = 1;

        public int VectorSplitCount
        {
            get { return vectorSplitCount; }
            set
            {
                // Zero or negative split counts are rejected with an exception.
                if (value < 1) throw new ArgumentException();
                if (vectorSplitCount != value)
                {
                    vectorSplitCount = value;
                    SetOption("VectorSplitCount", value);
                    RaisePropertyChanged("VectorSplitCount");
                }
            }
        }

        int _averagescount;

        /// <summary>
        /// A plain persisted count. No range check is applied to it.
        /// </summary>
        public int AveragesCount
        {
            get { return _averagescount; }
            set
            {
                if (_averagescount != value)
                {
                    _averagescount = value;
                    RaisePropertyChanged("AveragesCount");
                    SetOption("AveragesCount", AveragesCount);
                }
            }
        }

        double _masscompensation;

        public double MassCompensation
        {
            get { return _masscompensation; }
            set
            {
                if (_masscompensation != value)
                {
                    _masscompensation = value;
                    RaisePropertyChanged("MassCompensation");
                    SetOption("MassCompensation", MassCompensation);
                }
            }
        }

        bool _rotormasscenter;

        /// <summary>
        /// Switches the Rotor2P branch of ISOcalculation and ISOcalculationOk between the
        /// mass-center formula and the fixed XL 1 with qk 0.5.
        /// </summary>
        public bool RotorMassCenter
        {
            get { return _rotormasscenter; }
            set
            {
                if (_rotormasscenter != value)
                {
                    _rotormasscenter = value;
                    RaisePropertyChanged("RotorMassCenter");
                    SetOption("RotorMassCenter", RotorMassCenter);
                }
            }
        }

        /// <summary>
        /// Plane A's disbalance before unit scaling. It is written only by the constructor and
        /// ISOcalculation, and read when SelectedRotorDisbalance changes.
        /// </summary>
        double LastDisbalanceA;
        double _disbalancea;

        /// <summary>
        /// ReadOptions restores the stored value, but the ISOcalculation call at the end of
        /// ReadOptions overwrites it whenever ISOcalculationOk is true.
        /// </summary>
        public double DisbalanceA
        {
            get { return _disbalancea; }
            set
            {
                if (_disbalancea != value)
                {
                    _disbalancea = value;
                    RaisePropertyChanged("DisbalanceA");
                    SetOption("DisbalanceA", DisbalanceA);
                }
            }
        }

        /// <summary>
        /// The plane B counterpart of LastDisbalanceA, kept the same way.
        /// </summary>
        double LastDisbalanceB;
        double _disbalanceb;

        public double DisbalanceB
        {
            get { return _disbalanceb; }
            set
            {
                if (_disbalanceb != value)
                {
                    _disbalanceb = value;
                    RaisePropertyChanged("DisbalanceB");
                    SetOption("DisbalanceB", DisbalanceB);
                }
            }
        }

        /// <summary>
        /// Exactly one of the five image properties is Visible for each of RotorUnknown, RotorA,
        /// RotorB, Rotor1P and Rotor2P. Rotor2P drives ImgRotorTypeCVisible.
        /// </summary>
        public Visibility ImgRotorNoneVisible
        {
            get { return SelectedRotorType == RotorType.RotorUnknown ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ImgRotorTypeAVisible
        {
            get { return SelectedRotorType == RotorType.RotorA ? Visibility.Visible : Visibility.Collapsed; }
        }
        public Visibility ImgRotorTypeBVisible
        {
            get { return SelectedRotorType == RotorType.RotorB ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ImgRotorType1PVisible
        {
            get { return SelectedRotorType == RotorType.Rotor1P ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ImgRotorTypeCVisible
        {
            get { return SelectedRotorType == RotorType.Rotor2P ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Rotor inputs default to 1. Their positivity rule therefore holds, and ISOcalculation has
        /// non-zero divisors, before options are read.
        /// </summary>
        double _rotordima = 1;

        public double RotorDimA
        {
            get { return _rotordima; }
            set
            {
                // Rotor dimensions, diameters, speed and mass must be positive. RotorDimL has no
                // such check.
                if (value <= 0) throw new ArgumentException();
                if (_rotordima != value)
                {
                    _rotordima = value;
                    RaisePropertyChanged("RotorDimA");
                    SetOption("RotorDimA", RotorDimA);
                }
            }
        }

        double _rotordimb = 1;

        public double RotorDimB
        {
            get { return _rotordimb; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotordimb != value)
                {
                    _rotordimb = value;
                    RaisePropertyChanged("RotorDimB");
                    SetOption("RotorDimB", RotorDimB);
                }
            }
        }
        double _rotordiml = 1;

        /// <summary>
        /// A zero RotorDimL is rejected by ISOcalculationOk only for Rotor2P with RotorMassCenter
        /// on. For RotorB it is a multiplier, and zero gives zero disbalances.
        /// </summary>
        public double RotorDimL
        {
            get { return _rotordiml; }
            set
            {
                if (_rotordiml != value)
                {
                    _rotordiml = value;
                    RaisePropertyChanged("RotorDimL");
                    SetOption("RotorDimL", RotorDimL);
                }
            }
        }
        double _rotordims = 1;

        public double RotorDimS
        {
            get { return _rotordims; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotordims != value)
                {
                    _rotordims = value;
                    RaisePropertyChanged("RotorDimS");
                    SetOption("RotorDimS", RotorDimS);
                }
            }
        }
        double _rotorspeed = 1;

        /// <summary>
        /// The divisor of the reference imbalance m0 in ISOcalculation.
        /// </summary>
        public double RotorSpeed
        {
            get { return _rotorspeed; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotorspeed != value)
                {
                    _rotorspeed = value;
                    RaisePropertyChanged("RotorSpeed");
                    SetOption("RotorSpeed", RotorSpeed);
                }
            }
        }

        double _rotorda = 1;

        /// <summary>
        /// The divisor of plane A's disbalance in every rotor branch of ISOcalculation.
        /// </summary>
        public double RotordA
        {
            get { return _rotorda; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotorda != value)
                {
                    _rotorda = value;
                    RaisePropertyChanged("RotordA");
                    SetOption("RotordA", RotordA);
                }
            }
        }
        double _rotordb = 1;

        /// <summary>
        /// The divisor of plane B's disbalance for RotorA, RotorB and Rotor2P. Rotor1P leaves plane
        /// B at 0.
        /// </summary>
        public double RotordB
        {
            get { return _rotordb; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotordb != value)
                {
                    _rotordb = value;
                    RaisePropertyChanged("RotordB");
                    SetOption("RotordB", RotordB);
                }
            }
        }
        double _rotormass = 1;

        /// <summary>
        /// A factor of the reference imbalance m0, so doubling the mass doubles both disbalances.
        /// </summary>
        public double RotorMass
        {
            get { return _rotormass; }
            set
            {
                if (value <= 0) throw new ArgumentException();
                if (_rotormass != value)
                {
                    _rotormass = value;
                    RaisePropertyChanged("RotorMass");
                    SetOption("RotorMass", RotorMass);
                }
            }
        }

        bool _rotordimaenabled;
        /// <summary>
        /// The eleven enable flags raise no change notification of their own. SetupRecalculation
        /// sets them all and then raises notification for every name at once.
        /// </summary>
        public bool RotorDimAEnabled
        {
            get { return _rotordimaenabled; }
            set { _rotordimaenabled = value; }
        }

        bool _rotordimbenabled;
        public bool RotorDimBEnabled
        {
            get { return _rotordimbenabled; }
            set { _rotordimbenabled = value; }
        }

        bool _rotordimlenabled;
        public bool RotorDimLEnabled
        {
            get { return _rotordimlenabled; }
            set { _rotordimlenabled = value; }
        }

        bool _rotordimsenabled;
        public bool RotorDimSEnabled
        {
            get { return _rotordimsenabled; }
            set { _rotordimsenabled = value; }
        }

        bool _rotordaenabled;
        public bool RotordAEnabled
        {
            get { return _rotordaenabled; }
            set { _rotordaenabled = value; }
        }

        bool _rotordbenabled;
        public bool RotordBEnabled
        {
            get { return _rotordbenabled; }
            set { _rotordbenabled = value; }
        }

        bool _rotorspeedenabled;
        public bool RotorSpeedEnabled
        {
            get { return _rotorspeedenabled; }
            set { _rotorspeedenabled = value; }
        }

        bool _rotormasscenterenabled;
        public bool RotorMassCenterEnabled
        {
            get { return _rotormasscenterenabled; }
            set { _rotormasscenterenabled = value; }
        }

        bool _rotorclasslistenabled;
        public bool RotorClassListEnabled
        {
            get { return _rotorclasslistenabled; }
            set { _rotorclasslistenabled = value; }
        }

        bool _rotormassenabled;
        public bool RotorMassEnabled
        {
            get { return _rotormassenabled; }
            set { _rotormassenabled = value; }
        }

        bool _rotordisbalanceunitslistenabled;
        public bool RotorDisbalanceUnitsListEnabled
        {
            get { return _rotordisbalanceunitslistenabled; }
            set { _rotordisbalanceunitslistenabled = value; }
        }

        // enables or disables fields to enter values for recalculation process
        void SetupRecalculation()
        {
            RotorType drt = SelectedRotorType;

            // Every flag is cleared first, so RotorUnknown, or any type not listed below, leaves
            // all inputs disabled.
            RotorDimAEnabled = RotorDimBEnabled = RotorDimLEnabled = RotorDimSEnabled = RotordAEnabled = RotordBEnabled = RotorSpeedEnabled = RotorMassCenterEnabled = RotorMassEnabled = RotorClassListEnabled = RotorDisbalanceUnitsListEnabled = false;

            if (drt == RotorType.Rotor1P)
            {
                RotordAEnabled = RotorSpeedEnabled = RotorMassEnabled = RotorClassListEnabled = RotorDisbalanceUnitsListEnabled = true;
            }
            else if (drt == RotorType.RotorA)
            {
                // RotorA and RotorB enable the same eight inputs. Only RotorDimA, RotorDimS and
                // RotorMassCenter stay off.
                RotorDimBEnabled = RotorDimLEnabled = RotordAEnabled = RotordBEnabled = RotorSpeedEnabled = RotorMassEnabled = RotorClassListEnabled = RotorDisbalanceUnitsListEnabled = true;
            }
            else if (drt == RotorType.RotorB)
            {
                RotorDimBEnabled = RotorDimLEnabled = RotordAEnabled = RotordBEnabled = RotorSpeedEnabled = RotorMassEnabled = RotorClassListEnabled = RotorDisbalanceUnitsListEnabled = true;
            }
            else if (drt == RotorType.Rotor2P)
            {
                // Rotor2P enables all eleven inputs, including RotorMassCenter, which selects its
                // formula.
                RotorDimAEnabled = RotorDimSEnabled = RotorDimBEnabled = RotorDimLEnabled = RotordAEnabled = RotordBEnabled = RotorSpeedEnabled = RotorMassEnabled = RotorMassCenterEnabled = RotorClassListEnabled = RotorDisbalanceUnitsListEnabled = true;
            }
            RaisePropertyChanged("RotorDimAEnabled", "RotorDimBEnabled", "RotorDimLEnabled", "RotorDimSEnabled", "RotordAEnabled", "RotordBEnabled", "RotorSpeedEnabled", "RotorMassCenterEnabled", "RotorMassEnabled", "RotorClassListEnabled", "RotorDisbalanceUnitsListEnabled");

            // Runs only after the flags and their notifications have been updated.
            Coordinator.RefreshOtherCommands();
        }
 
        /// <summary>
        /// Called from the device-mode, sampling-rate and buffer-size setters.
        /// </summary>
        private void CalcAcquisitionTime()
        {
            var res = "?";
            // A negative index means nothing is selected in the list. The time is then shown as
            // "?" and the cursor is not repositioned.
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
            // Both lists are read only after the index checks above. The sampling item's payload
            // is a pair whose first value is the hardware clock.
            var oi = SamplingRateList[SamplingRateSelectedIndex];
            var oiDevMode = DeviceModeList[DeviceModeSelectedIndex];

            if (oi != null && oiDevMode != null)
            {
                var p0 = oi.PayLoad as Tuple<int, int>;
                var hwClock = p0.Item1;
                
                var devMode = (DeviceModeType)oiDevMode.PayLoad;
                int m = 1;
                if (devMode == DeviceModeType.TriAxial|| devMode == DeviceModeType.HiPrecDual)
                    m = 2;
                if (hwClock != 0)
                {
                    // Acquisition time is samples divided by clock, doubled for TriAxial and
                    // HiPrecDual modes. For example, 65536 samples at 25600 Hz gives 2.56 s, or
                    // 5.12 s when doubled.
                    var ttl = ((double)BufferSize / hwClock)*m;
                    string un;
                    // GetProperUnit returns a factor and a prefix. The factor is multiplied into
                    // the seconds value, and the prefix is placed before "s" in the text.
                    var pu = Helpers.GetProperUnit(ttl, out un);
                    ttl *= pu;
                    // Only sub-unit prefixes are kept, so a duration at or above 1000 s is folded
                    // back into plain seconds rather than shown as "ks" or "Ms".
                    if (un == "k")
                    {
                        ttl *= 1000;
                        un = "";
                    }
                    if (un == "M")
                    {
                        ttl *= 1000000;
                        un = "";
                    }
                    res = Helpers.RoundInUnit(ttl) + " " + un + "s";
                }
            }
            AcquisitionTime = res;
            SetupCursorT();
        }

        /// <summary>
        /// Publishes where trigger cursor T sits in the captured buffer: the hardware's trigger
        /// offset for the current device mode and sampling index, clamped to the buffer.
        /// </summary>
        void SetupCursorT()
        {
            int ofs = 0;
            // Without hardware the offset stays 0, so the cursor is placed at the start of the
            // buffer.
            if (Coordinator.UsedHardware != null)
                ofs = (int)Coordinator.UsedHardware.GetOption(OptionKey.okTriggerOffset, new Tuple<DeviceModeType, int>((DeviceModeType)Coordinator.UsedDeviceMode, SamplingRateSelectedIndex));
            var chnum = Helpers.RAMMultiplier((DeviceModeType)Coordinator.UsedDeviceMode);
            var shiftptr = ofs;
            // Clamps the pretrigger offset into the captured buffer, which holds
            // RAMMultiplier(mode) × BufferSize samples. With 2 × 1024, an offset of 5000 becomes
            // 2046.
            if (shiftptr >= chnum * BufferSize) shiftptr = chnum * BufferSize - 2;
            if (shiftptr < 0) shiftptr = 0;
            Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(false, CursorType.T, shiftptr, UsedCursorGroup));
        }

        /// <summary>
        /// An empty name, used by SetDefaults and ReadOptions, or the device-mode name runs the
        /// refresh. Any other name does nothing.
        /// </summary>
        void SetupDependencies(string propname)
        {
            if (propname == "" || propname == "DeviceModeSelectedIndex")
            {
                // Reads the backing field directly and assumes a valid selected index. A negative
                // DeviceModeSelectedIndex would fail here.
                var devmode = (DeviceModeType)DeviceModeList[_devicemodeselectedindex].PayLoad;
                var optname = (string)DeviceModeList[_devicemodeselectedindex].DisplayValue;
                // The hardware picks the sampling-rate work mode from the device-mode payload
                // converted to int. The sync name sent below carries it as WM_ followed by the
                // number.
                int WM = Coordinator.UsedHardware.GetOptionListWorkMode(OptionListKey.olkSamplingRates, new Tuple<int>((int)devmode));
                SamplingRateList.WorkMode = WM;
                RequestOptionsSync(string.Format("WM_{0}", WM));
                // Changing the device mode changes the allowed sampling clocks. The current
                // selection is revalidated against the new work mode.
                SamplingRateSelectedIndex = SamplingRateList.CheckSelected(SamplingRateSelectedIndex);
            }
        }

        /// <summary>
        /// Publishes the head-points position under the key HeadPoints, on the same
        /// VibroOptionChanged event used for sensor slots.
        /// </summary>
        void MassPointsChanged()
        {
            Coordinator.LocalEventAggregator.GetEvent<VibroOptionChanged>().Publish(new Tuple<string, object>("HeadPoints", HeadPointsSelectedIndex));
        }

        /// <summary>
        /// The payload is a (slot key, SensorList position) pair, for example ("SensorB", 3).
        /// </summary>
        void SensorChanged(string skey, int idx)
        {
            Coordinator.LocalEventAggregator.GetEvent<VibroOptionChanged>().Publish(new Tuple<string, object>(skey, idx));
        }

        /// <summary>
        /// Returns false when the rotor type is unknown or a divisor that ISOcalculation would use
        /// for that type is zero, and true otherwise.
        /// </summary>
        public bool ISOcalculationOk()
        {

            // Setters reject speeds and diameters of zero or less, but the checks here still guard
            // the divisions in ISOcalculation when it runs before options are read.
            if (RotorSpeed == 0) return false;
            var rt = SelectedRotorType;
            if (rt == RotorType.RotorUnknown) return false;

            if (rt == RotorType.Rotor1P)
            {
                if (RotordA == 0) return false;
            }
            if (rt == RotorType.RotorA)
            {
                if (RotordA == 0 || RotordB == 0) return false;
            }
            if (rt == RotorType.RotorB)
            {
                // RotorB also divides by RotorDimB in its L / B factor.
                if (RotordA == 0 || RotordB == 0 || RotorDimB == 0) return false;
            }
            if (rt == RotorType.Rotor2P)
            {
                if (RotorMassCenter)
                {
                    // Example: A 1, B 1 and S 2 make A + B − S zero, so the mass-center formula
                    // cannot run.
                    if (RotorDimL == 0 || (RotorDimA + RotorDimB - RotorDimS) == 0) return false;
                }
                // With RotorMassCenter off, XL is 1, matching ISOcalculation. The four q terms are
                // the same denominators used there, so any zero rules the calculation out before
                // it divides.
                var XL = RotorMassCenter ? (RotorDimS - RotorDimA) / (RotorDimA + RotorDimB - RotorDimS) : 1;
                var q1 = RotorDimL - RotorDimA + XL * (RotorDimL - RotorDimA - RotorDimB);
                // The same denominator as m12 in ISOcalculation; the two must stay identical or this
                // check stops guarding that division.
                var q2 = RotorDimL - RotorDimA - XL * (RotorDimL - RotorDimA - RotorDimB);
                // With XL 1, the four terms reduce to 2L − 2A − B, B, 2A + B and −B. For example,
                // L 1, A 0.5 and B 1 make q1 zero.
                var q3 = RotorDimA + XL * (RotorDimA + RotorDimB);
                var q4 = RotorDimA - XL * (RotorDimA + RotorDimB);
                if (q1 == 0) return false;
                if (q2 == 0) return false;
                if (q3 == 0) return false;
                if (q4 == 0) return false;
                if (RotordA == 0 || RotordB == 0) return false;
            }
            return true;
        }

        public void ISOcalculation()
        {
            // Does nothing and leaves DisbalanceA/B unchanged when the inputs would divide by zero
            // or the rotor type is undefined.
            if (!ISOcalculationOk()) return;
            double m0;
            var cl = SelectedRotorClass.Value();
            // Reference imbalance for the whole rotor: 1000 times mass times class value, divided
            // by 2π times speed. With mass 10, class value 6.3 and speed 300 this is 63000 /
            // 1884.96, about 33.4. The per-type branches below split this between the planes.
            m0 = 1000 * RotorMass * cl / (2 * Math.PI * RotorSpeed);
            var rt = SelectedRotorType;
            var disbu = selectedRotorDisbalance.Value();
            // Both planes are reset first, so a TypeI rotor always ends with DisbalanceB at 0.
            DisbalanceA = 0;
            DisbalanceB = 0;
            // Rotor1P puts half of m0 on plane A only. With m0 33.4 and RotordA 0.1 this gives
            // 167.
            if (rt == RotorType.Rotor1P)
            {
                DisbalanceA = m0 / 2 / RotordA;
            }
            // RotorA splits m0 evenly, and each plane's half is divided by its own diameter.
            if (rt == RotorType.RotorA)
            {
                DisbalanceA = m0 / 2 / RotordA;
                DisbalanceB = m0 / 2 / RotordB;
            }
            // RotorB scales each plane by L / B / 2 instead. L 2 and B 1 make that factor 1, so
            // each plane gets m0 divided by its diameter.
            if (rt == RotorType.RotorB)
            {
                DisbalanceA = m0 / RotordA * (RotorDimL / RotorDimB / 2);
                DisbalanceB = m0 / RotordB * (RotorDimL / RotorDimB / 2);
            }
            if (rt == RotorType.Rotor2P)
            {
                double XL, qk;
                if (RotorMassCenter)
                {
                    XL = (RotorDimS - RotorDimA) / (RotorDimA + RotorDimB - RotorDimS);
                    qk = 1 - RotorDimS / RotorDimL;
                }
                else
                {
                    XL = 1;
                    qk = 0.5;
                }
                // Example without mass center, with L 1, A 0.2 and B 0.6. The denominators are
                // 1.0, 0.6, 1.0 and −0.6, so m11 and m21 are 0.5·m0 while m12 and m22 are about
                // 0.83·m0. The minimum, 0.5·m0, is divided by RotordA and, because XL is 1, by
                // RotordB for plane B.
                var m11 = Math.Abs(m0 * (qk * RotorDimL) / (RotorDimL - RotorDimA + XL * (RotorDimL - RotorDimA - RotorDimB)));
                var m12 = Math.Abs(m0 * (qk * RotorDimL) / (RotorDimL - RotorDimA - XL * (RotorDimL - RotorDimA - RotorDimB)));
                var m21 = Math.Abs(m0 * ((1 - qk) * RotorDimL) / (RotorDimA + XL * (RotorDimA + RotorDimB)));
                var m22 = Math.Abs(m0 * ((1 - qk) * RotorDimL) / (RotorDimA - XL * (RotorDimA + RotorDimB)));
                // The smallest of the four candidate imbalances is kept for plane A. Plane B gets
                // the same value scaled by XL.
                m0 = Math.Min(m11, m12);
                m0 = Math.Min(m0, m21);
                m0 = Math.Min(m0, m22);
                DisbalanceA = Math.Abs(m0) / RotordA;
                DisbalanceB = Math.Abs(m0 * XL) / RotordB;
            }
            // The raw per-plane values are kept before unit scaling, so a later change of
            // SelectedRotorDisbalance can rescale them without running the calculation again.
            LastDisbalanceA = DisbalanceA;
            LastDisbalanceB = DisbalanceB;
            // Unit scaling is applied last, after the Last values are stored. Moving it above them
            // would apply the unit factor twice when the unit changes.
            DisbalanceA *= disbu;
            DisbalanceB *= disbu;
        }

        /// <summary>
        /// Availability per command code. 100 is always available, and 101 needs a selected sensor
        /// in a non-empty list. 102 also needs more than one sensor, so the last sensor cannot be
        /// deleted, and 103 needs one to four checked sensors. Any other code is unavailable.
        /// </summary>
        public bool CanCommandVibro(string cp)
        {
            switch (cp)
            {
                case "100": return true;
                case "101": return ExistsSelectedSensor();
                case "102": return ExistsSelectedSensor() && SensorList.Count > 1;
                case "103":
                    var selectedCount = CheckableSensorList.Count(sw=>sw.IsSelected);
                    return selectedCount >= 1 && selectedCount <= 4;
            }
            return false;
        }

        /// <summary>
        /// Re-checks CanCommandVibro itself, so an unavailable code does nothing. Codes 100 and 101
        /// end in the sensor dialog, 102 removes a sensor, and 103 sends the checked set to the
        /// hardware.
        /// </summary>
        public void CommandVibro(string cp)
        {
            if (CanCommandVibro(cp))
            {
                bool addiUserAction = false;
                Sensor sensor = null;
                switch (cp)
                {
                    case "100":
                        addiUserAction = true;
                        // A blank sensor with empty strings, zero values and type sttA. Code 100
                        // is the only one that passes true as addiUserAction.
                        sensor = new Sensor("", "", 0, 0, SensorTypeType.sttA);
                        break;
                    case "101":
                        sensor = SelectedSensor.Sensor;
                        break;
                    case "102":
                        sensor = SelectedSensor.Sensor;
                        if (sensor != null)
                        {
                            var sensorindex = SensorList.IndexOf(sensor);
                            var count = SensorList.Count;
                            if (sensorindex >= 0 && count > 1)
                            {
                                var sa = SensorASelectedIndex >= 0 ? SensorList[SensorASelectedIndex] : null;
                                var sb = SensorBSelectedIndex >= 0 ? SensorList[SensorBSelectedIndex] : null;
                                var sc = SensorCSelectedIndex >= 0 ? SensorList[SensorCSelectedIndex] : null;
                                var sd = SensorDSelectedIndex >= 0 ? SensorList[SensorDSelectedIndex] : null;
                                // The assigned sensors are captured before removal because
                                // removing one shifts the indexes of those after it. Each slot is
                                // then re-resolved by identity, and a slot that held the removed
                                // sensor falls back to index 0.
                                SensorList.Remove(sensor);
                                // Example: the list is [s0, s1, s2], with slot A on s2 and slot B
                                // on s1. Deleting s1 gives [s0, s2]; slot A becomes 1, and slot B
                                // falls back to 0. Each changed index also stores its option and
                                // publishes VibroOptionChanged.
                                if (sa != null && !sa.Equals(sensor))
                                    SensorASelectedIndex = SensorList.IndexOf(sa);
                                else
                                    SensorASelectedIndex = 0;
                                if (sb != null && !sb.Equals(sensor))
                                    SensorBSelectedIndex = SensorList.IndexOf(sb);
                                else
                                    SensorBSelectedIndex = 0;
                                if (sc != null && !sc.Equals(sensor))
                                    SensorCSelectedIndex = SensorList.IndexOf(sc);
                                else
                                    SensorCSelectedIndex = 0;
                                if (sd != null && !sd.Equals(sensor))
                                    SensorDSelectedIndex = SensorList.IndexOf(sd);
                                else
                                    SensorDSelectedIndex = 0;
                                // Rewrite runs only after the slot indexes match the shortened
                                // list.
                                SensorList.Rewrite();
                            }
                        }
                        // Delete never opens the sensor dialog, so it returns here instead of
                        // breaking.
                        return;
                    case "103":
                        int slot = 0;
                        // Up to four checked sensors are sent (CanCommandVibro allows no more), with
                        // their list positions in slot order and unused slots left at -1.
                        int[] sensorIndexes = new int[4] { -1, -1, -1, -1 };
                        // Example: with entries 0 and 3 checked, the array sent is {0, 3, -1, -1}.
                        for (var i = 0; i < CheckableSensorList.Count; i++)
                        {
                            if (CheckableSensorList[i].IsSelected)
                                sensorIndexes[slot++] = i;
                        }
                        (Coordinator.UsedHardware as IVibroHardware).FlashSpiSensorsDataBaseSend(sensorIndexes);
                        break;   
                }
                // Code 103 leaves sensor null and ends here. Code 101 also ends here if the
                // selected wrapper holds no sensor.
                if (sensor == null) return;
                // SensorViewModel picks up its coordinator from this static during construction.
                // The static is cleared again right after so other view models are not affected.
                ViewModelBase.CurrentCoordinator = Coordinator;
                var vm = new SensorViewModel(SensorList, sensor, addiUserAction);
                ViewModelBase.CurrentCoordinator = null;
                // The view is bound to the view model before RunSensorDialog is called on it.
                SensorView w = new SensorView();
                w.DataContext = vm;
                vm.RunSensorDialog();
            }
        }

        bool ExistsSelectedSensor()
        {
            return SensorList.Count > 0 && SelectedSensor != null;
        }

        void OnPropertyChangeRequest(object ob)
        {
            // Payloads that are not a (string, object) pair are ignored. Names other than MassTest
            // only toggle the guard flag.
            var t1 = ob as Tuple<string, object>;
            if (t1 != null)
            {
                var propname = t1.Item1;
                // Set while applying a value that came from another view model, so the MassTest
                // setter does not publish it back and start an echo loop.
                PropertyChangeRequestActive = true;
                switch (propname)
                {
                    case "MassTest":
                        // The incoming mass is normalized. It is split back into a value and a
                        // unit index, and the unit is set first so the MassTest setter normalizes
                        // with the right unit.
                        var mass = (double)t1.Item2;
                        int massUnitIndex;
                        mass = Helpers.DenormalizedMass(mass, out massUnitIndex, MassUnitsList);
                        MassTestMassUnitsSelectedIndex = massUnitIndex;
                        MassTest = mass;
                        break;
                }
                PropertyChangeRequestActive = false;
            }
        }

        void OnArenaFileChanged(string fnm)
        {
            ArenaFileName = fnm;
        }

        void OnOptionsSyncRequired(object ob)
        {
            var t1 = ob as Tuple<ViewModelBase, string>;
            if (t1 != null)
            {
                // Ignores sync requests raised by this view model itself, so re-reading the values
                // cannot trigger another sync.
                if (t1.Item1 != this)
                {
                    if (Coordinator != null && Coordinator.HardwareOptions != null)
                    {
                        // Only three names are handled. Other sync names sent by this class, such
                        // as ChannelWindowSelectedIndex or the WM_ and WM1_ forms, match no case
                        // and are ignored here.
                        switch (t1.Item2)
                        {
                            case "ChannelGainSelectedIndex":
                                // Both gains are re-read for the single key that either gain
                                // setter sends.
                                ChannelGainASelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogChannelGain", Channel.A.Idx());
                                ChannelGainBSelectedIndex = Coordinator.HardwareOptions.IntOption("AnalogChannelGain", Channel.B.Idx());
                                break;
                            case "SamplingRateSelectedIndex":
                                SamplingRateSelectedIndex = Coordinator.HardwareOptions.IntOption("SamplingClock");
                                break;
                            case "FftBufLengthSelectedIndex":
                                FftBufLengthSelectedIndex = Coordinator.HardwareOptions.IntOption("FftBufferSize");
                                break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Any add, remove or reset in the wrapper list refreshes Commandvibro, because code 103
        /// counts the checked entries.
        /// </summary>
        void CheckableSensorListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Coordinator != null)
                Coordinator.Commandvibro.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// With auto-load on, the newest session of the folder is loaded when the workspace opens.
        /// </summary>
        public override void Start()
        {
            // The Count check keeps Last from throwing on an empty list. After a folder scan the
            // last entry is the newest, though entries added later by a save or by AddSession sit
            // after it.
            if (AutoLoadSession && sessionFiles.Count > 0)
                LoadSessionExecute(sessionFiles.Last());
        }

        /// <summary>
        /// Fills a bag with defaults, then refreshes the work modes and disbalances from the
        /// current state.
        /// </summary>
        public override void SetDefaults(OptionBag bag)
        {
            base.SetDefaults(bag);
            if (!Coordinator.UsedDeviceInfo.IsDevicePresent)
            {
                // Without a connected device, defaults to a 65536-sample buffer and the first FFT
                // length.
                bag.SetOption("BufferSize", 65536);
                bag.SetOption("FftBufferSize", 0);
            }
            // The measurement number is reset to 0 whether or not a device is present.
            bag.SetOption("VibroMeasurementNumber", 0);
            SetupDependencies("");
            ISOcalculation();
        }

        public override void ReadOptions(OptionBag bag)
        {
            // The three session options are read only when present. Every later option is read
            // without a presence check and cast to its expected type.
            if (bag.HasOption("AutoLoadLastSession"))
                AutoLoadSession = (bool)bag.GetOption("AutoLoadLastSession");
            if (bag.HasOption("SessionSaveDirectory"))
                DirectoryPath = (string)bag.GetOption("SessionSaveDirectory");
            if (bag.HasOption("AutoSaveSession"))
                AutoSaveSession = (bool)bag.GetOption("AutoSaveSession");
            // PlaceType and VectorSplitCount are read before the device mode. VectorSplitCount
            // throws if the bag holds a value below 1.
            SelectedPlaceTypeValue = (PlaceType)bag.GetOption("PlaceType");
            VectorSplitCount = bag.IntOption("VectorSplitCount");
            // The device mode is set before the sampling clock, because its setter re-filters the
            // clock list.
            DeviceModeSelectedIndex = bag.IntOption("DeviceMode");
            SamplingRateSelectedIndex = bag.IntOption("SamplingClock");

            AveragesCount = bag.IntOption("AveragesCount");
            MassCompensation = (double)bag.GetOption("MassCompensation");
            // The positive-only rotor setters throw if the bag holds 0 or less for any of these
            // values.
            RotorDimA = (double)bag.GetOption("RotorDimA");
            RotorDimB = (double)bag.GetOption("RotorDimB");
            RotorDimL = (double)bag.GetOption("RotorDimL");
            RotorDimS = (double)bag.GetOption("RotorDimS");
            RotorMassCenter = (bool)(bag.GetOption("RotorMassCenter"));
            RotorSpeed = (double)bag.GetOption("RotorSpeed");
            RotordA = (double)bag.GetOption("RotordA");
            RotordB = (double)bag.GetOption("RotordB");
            RotorMass = (double)bag.GetOption("RotorMass");
            DisbalanceA = (double)bag.GetOption("DisbalanceA");
            DisbalanceB = (double)bag.GetOption("DisbalanceB");

            // Channel entries 0 and 1 of AnalogChannelGain go to gains A and B.
            ChannelGainASelectedIndex = bag.IntOption("AnalogChannelGain", 0);
            ChannelGainBSelectedIndex = bag.IntOption("AnalogChannelGain", 1);

            HeadPointsSelectedIndex = bag.IntOption("HeadPoints");
            TestShiftsSelectedIndex = bag.IntOption("TestShift");
            SelectedRotorClass = (RotorClass)bag.IntOption("RotorClass");
            // Setting the type calls SetupRecalculation, which uses the coordinator to refresh
            // other commands.
            SelectedRotorType = (RotorType)bag.IntOption("RotorType");
            // If the unit differs from the current one, its setter recomputes DisbalanceA and
            // DisbalanceB from LastDisbalanceA and LastDisbalanceB. That replaces the values read
            // above until ISOcalculation runs at the end.
            SelectedRotorDisbalance = (RotorDisbalance)bag.IntOption("RotorDisbalance");

            // Each slot index that changes is stored and published on VibroOptionChanged as it is
            // read.
            SensorASelectedIndex = bag.IntOption("SensorA");
            SensorBSelectedIndex = bag.IntOption("SensorB");
            SensorCSelectedIndex = bag.IntOption("SensorC");
            SensorDSelectedIndex = bag.IntOption("SensorD");


            SpeedTolerance = bag.IntOption("SpeedTolerance");
            var mass = (double)bag.GetOption("MassTest");
            int massUnitIndex;
            // Same denormalization as in OnPropertyChangeRequest. The unit index must be assigned
            // before MassTest.
            mass = Helpers.DenormalizedMass(mass, out massUnitIndex, MassUnitsList);
            MassTestMassUnitsSelectedIndex = massUnitIndex;
            MassTest = mass;

            // BufferSize is restored before its index so the FFT work mode is derived before
            // FftBufLengthSelectedIndex is read back below.
            BufferSize = bag.IntOption("BufferSize");
            BufferSizeSelectedIndex = bag.IntOption("BufferSizeIndex");
            // Only channel 0's window is read, and its setter then writes the value to both
            // channels.
            ChannelWindowSelectedIndex = bag.IntOption("AnalogFftWindow", 0);
            FftBufLengthSelectedIndex = bag.IntOption("FftBufferSize");

            BeepOnTrigger = (bool)bag.GetOption("BeepOnTrigger");
            base.ReadOptions(bag);
            // Runs after all values are loaded, so the work modes and disbalances reflect the
            // restored state rather than the intermediate setter calls.
            SetupDependencies("");
            ISOcalculation();
        }

        /// <summary>
        /// MassTest is normalized with its unit before writing, SpeedTolerance is written as the
        /// derived flag number, and the single window setting is written for both channels.
        /// </summary>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption("AutoLoadLastSession", AutoLoadSession);
            bag.SetOption("SessionSaveDirectory", DirectoryPath);
            bag.SetOption("AutoSaveSession", AutoSaveSession);

            bag.SetOption("DeviceMode", DeviceModeSelectedIndex);
            bag.SetOption("SamplingClock", SamplingRateSelectedIndex);

            bag.SetOption("AveragesCount", AveragesCount);
            bag.SetOption("MassCompensation", MassCompensation);
            bag.SetOption("RotorDimA", RotorDimA);
            bag.SetOption("RotorDimB", RotorDimB);
            bag.SetOption("RotorDimL", RotorDimL);
            bag.SetOption("RotorDimS", RotorDimS);
            bag.SetOption("RotorMassCenter", RotorMassCenter);
            bag.SetOption("RotorSpeed", RotorSpeed);
            bag.SetOption("RotordA", RotordA);
            bag.SetOption("RotordB", RotordB);
            bag.SetOption("RotorMass", RotorMass);
            bag.SetOption("DisbalanceA", DisbalanceA);
            bag.SetOption("DisbalanceB", DisbalanceB);

            bag.SetOption("AnalogChannelGain", 0, ChannelGainASelectedIndex);
            bag.SetOption("AnalogChannelGain", 1, ChannelGainBSelectedIndex);

            bag.SetOption("HeadPoints", HeadPointsSelectedIndex);
            bag.SetOption("TestShift", TestShiftsSelectedIndex);
            bag.SetOption("RotorClass", SelectedRotorClass);
            bag.SetOption("RotorType", SelectedRotorType);

            // Both the buffer-size position here and the BufferSize sample count below are
            // written. ReadOptions restores the count before the position.
            bag.SetOption("BufferSizeIndex", BufferSizeSelectedIndex);
            bag.SetOption("AnalogFftWindow", 0, ChannelWindowSelectedIndex);
            bag.SetOption("AnalogFftWindow", 1, ChannelWindowSelectedIndex);
            bag.SetOption("RotorDisbalance", SelectedRotorDisbalance);

            bag.SetOption("SensorA", SensorASelectedIndex);
            bag.SetOption("SensorB", SensorBSelectedIndex);
            bag.SetOption("SensorC", SensorCSelectedIndex);
            bag.SetOption("SensorD", SensorDSelectedIndex);
            bag.SetOption("MassTest", Helpers.NormalizedMass(MassTest, MassTestMassUnitsSelectedIndex, MassUnitsList));
            bag.SetOption("SpeedTolerance", SpeedTolerance);

            bag.SetOption("BufferSize", BufferSize);
            bag.SetOption("FftBufferSize", FftBufLengthSelectedIndex);
            bag.SetOption("BeepOnTrigger", BeepOnTrigger);
            base.WriteOptions(bag);
        }


    }
}
