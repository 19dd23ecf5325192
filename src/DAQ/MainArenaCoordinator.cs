/*
 * Acts as the top-level coordinator of the main arena screen. It owns the main screen's view
 * models and plugs its own commands into the shared composite commands of GlobalCommandsProxy. It
 * tracks which coordinator's view fills the "MainArenaRegionName" region and starts a
 * device-specific coordinator for the chosen device and mode. Device attach and remove events fill
 * and prune the production list. On the first activation, the last used device and mode are read
 * from the ini config and an auto-start is published. That auto-start feeds the same start command
 * as a manual start, through the shared Auto fields. DeregisterComponents undoes every
 * subscription and registration made in the constructor.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Win32;
using Nini.Config;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using CommonServiceLocator;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Commands;
using Infrastructure.Interfaces;
using Infrastructure.Events;
using Infrastructure.Resources;

using DAQ.Views;
using DAQ.ViewModels;

using System.Runtime.InteropServices;

using System.Diagnostics;

namespace DAQ
{
    class MainArenaCoordinator : ViewModelCoordinatorBase
    {
        /// <summary>
        /// Integer tags written into the Tag property of each view model registered in
        /// CreateViewModels, so each instance can be identified by number.
        /// </summary>
        private enum ViewModelTags
        {
            vmtNone = 0,
            vmtMainArenaViewModel = 1,
            vmtJalreLixViewModel = 2,
            vmtProgrammersViewModel = 3,
            vmtMeasurementsViewModel = 4,
            vmtBalanceViewModel = 5,
            vmtPresentationViewModel = 6,
            vmtConsoleViewModel = 7,
            vmtMainPresenterViewModel = 8,
        }

        /// <summary>
        /// Filled by CreateViewModels. Most handlers below read mMainArenaViewModel without a null
        /// check, so they rely on CreateViewModels having run.
        /// </summary>
        MainArenaViewModel mMainArenaViewModel = null;
        ComponentsWPF.ViewModels.JalreLixViewModel mJalreLixViewModel = null;
        ComponentsWPF.ViewModels.ProgrammersViewModel mProgrammersViewModel = null;
        ComponentsWPF.ViewModels.MeasurementsViewModel mMeasurementsViewModel = null;
        ComponentsWPF.ViewModels.BalanceViewModel mBalanceViewModel = null;
        ComponentsWPF.ViewModels.PresentationViewModel mPresentationViewModel = null;
        ComponentsWPF.ViewModels.ConsoleViewModel mConsoleViewModel = null;
        ComponentsWPF.ViewModels.MainPresenterViewModel mMainPresenterViewModel = null;

        /// <summary>
        /// Set to true by ExitExecute just before the quit message is posted, so other code can
        /// tell a shutdown is under way. It is never reset here.
        /// </summary>
        public bool RequestToExitPending { get; private set; }

        readonly CoordinatorRegistry coordinatorregistry;
        /// <summary>
        /// Not readonly because OnDeviceInfoRemoved and AttachDeviceRequest fetch it again from the
        /// service locator if it is ever null.
        /// </summary>
        IEventAggregator eventaggregator;
        readonly IRegionManager regionmanager;

        /// <summary>
        /// These command instances are registered with the global composite commands in the
        /// constructor. DeregisterComponents must unregister these same instances, because
        /// registration is matched by reference.
        /// </summary>
        readonly DelegateCommand<object> commandactivatearenaview;
        readonly DelegateCommand<object> commandfilldevicemodes;
        readonly DelegateCommand<object> commandstartselectedarena; 
        readonly DelegateCommand<object> commandhelp;
        readonly DelegateCommand<object> commandlanguage;
        readonly DelegateCommand commandupgrade;
        readonly DelegateCommand commandabout;
        readonly DelegateCommand commandresettodefaults;
        readonly DelegateCommand commandcleanupfiles;
        readonly DelegateCommand commandexit;
        readonly DelegateCommand commandforceexit;
        /// <summary>
        /// Takes the coordinator to close as a typed parameter, unlike the object-typed
        /// DelegateCommands above.
        /// </summary>
        readonly RelayCommand<ViewModelCoordinatorBase> commandCloseView;

        /// <summary>
        /// The coordinator whose MainView is currently in the main region. It is null only until
        /// the constructor's Activate(this) call.
        /// </summary>
        ViewModelCoordinatorBase ActiveCoordinator= null;

        /// <summary>
        /// Makes sure the last-used-device lookup in Activate runs once, on the very first
        /// activation.
        /// </summary>
        bool AutoStartDone = false;
        /// <summary>
        /// Set together when a configured last-used device is found. StartSelectedArenaExecute
        /// clears AutoDevice and AutoMode, but it keeps reading AutoModeIndex after the clear, so
        /// that field is not reset there.
        /// </summary>
        DeviceInfo AutoDevice = null;
        int AutoMode = -1;
        int AutoModeIndex = -1;

        /// <summary>
        /// Win32 call that posts WM_QUIT with the given exit code to the calling thread's message
        /// queue. ExitExecute uses it.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern void PostQuitMessage(int nExitCode);


        /// <summary>
        /// The order matters here. Services and commands must exist before the final
        /// Activate(this), which uses regionmanager and raises can-execute on the commands. The
        /// AutoStartRequired subscription must come first so that the auto-start published inside
        /// that first Activate is received.
        /// </summary>
        public MainArenaCoordinator():base()
        {
            RequestToExitPending = false;
            coordinatorregistry = ServiceLocator.Current.GetInstance<CoordinatorRegistry>();
            eventaggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            GlobalCommandsProxy gcx = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            regionmanager = ServiceLocator.Current.GetInstance<IRegionManager>();
            IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();

            // The second argument keeps a strong reference to this subscriber, so these handlers
            // stay alive until DeregisterComponents unsubscribes them.
            eventaggregator.GetEvent<DeviceInfoAttached>().Subscribe(OnDeviceInfoAttached, true);
            eventaggregator.GetEvent<DeviceInfoRemoved>().Subscribe(OnDeviceInfoRemoved, true);
            eventaggregator.GetEvent<AutoStartRequired>().Subscribe(OnAutoStartRequired, true);

            commandactivatearenaview = new DelegateCommand<object>(CommandActivateArenaViewExecute, CommandActivateArenaViewCanExecute);
            commandfilldevicemodes = new DelegateCommand<object>(FillDeviceModesExecute, FillDeviceModesCanExecute);
            commandstartselectedarena = new DelegateCommand<object>(StartSelectedArenaExecute, StartSelectedArenaCanExecute);
            // Help, About and ForceExit are always enabled.
            commandhelp = new DelegateCommand<object>(HelpExecute, (t) => { return true; });
            commandlanguage = new DelegateCommand<object>(LanguageExecute, LanguageCanExecute);
            commandupgrade = new DelegateCommand(UpgradeExecute, UpgradeCanExecute);
            commandabout = new DelegateCommand(AboutExecute, () => { return true; });
            commandresettodefaults = new DelegateCommand(ResetToDefaultsExecute, ResetToDefaultsCanExecute);
            commandcleanupfiles = new DelegateCommand(CleanupFilesExecute, CleanupFilesCanExecute);
            commandexit = new DelegateCommand(ExitExecute, ExitCanExecute);
            // Force exit runs the same ExitExecute as exit and differs only in its can-execute
            // delegate.
            commandforceexit = new DelegateCommand(ExitExecute, () => { return true; });
            commandCloseView = new RelayCommand<ViewModelCoordinatorBase>(CloseView, CanCloseView);

            // A Prism CompositeCommand runs all its registered children and reports can-execute
            // false if any child does. These registrations therefore make this coordinator one
            // participant in each global command.
            gcx.CommandCloseView.RegisterCommand(commandCloseView);
            gcx.CommandExit.RegisterCommand(commandexit);
            gcx.CommandForceExit.RegisterCommand(commandforceexit);
            gcx.CommandActivateArenaView.RegisterCommand(commandactivatearenaview);
            gcx.CommandFillDeviceModes.RegisterCommand(commandfilldevicemodes);
            gcx.CommandStartSelectedArena.RegisterCommand(commandstartselectedarena);
            gcx.CommandHelp.RegisterCommand(commandhelp);
            gcx.CommandLanguage.RegisterCommand(commandlanguage);
            gcx.CommandUpgrade.RegisterCommand(commandupgrade);
            gcx.CommandAbout.RegisterCommand(commandabout);
            gcx.CommandResetToDefaults.RegisterCommand(commandresettodefaults);
            gcx.CommandCleanupFiles.RegisterCommand(commandcleanupfiles);

            Activate(this);
        }

        /// <summary>
        /// Mirror of the constructor. Each command and handler removed here must be the same
        /// instance that was added there.
        /// </summary>
        protected override void DeregisterComponents()
        {
            base.DeregisterComponents();

            GlobalCommandsProxy gcx = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            gcx.CommandCloseView.UnregisterCommand(commandCloseView);
            gcx.CommandExit.UnregisterCommand(commandexit);
            gcx.CommandForceExit.UnregisterCommand(commandforceexit);
            gcx.CommandActivateArenaView.UnregisterCommand(commandactivatearenaview);
            gcx.CommandFillDeviceModes.UnregisterCommand(commandfilldevicemodes);
            gcx.CommandStartSelectedArena.UnregisterCommand(commandstartselectedarena);
            gcx.CommandHelp.UnregisterCommand(commandhelp);
            gcx.CommandLanguage.UnregisterCommand(commandlanguage);
            gcx.CommandUpgrade.UnregisterCommand(commandupgrade);
            gcx.CommandAbout.UnregisterCommand(commandabout);
            gcx.CommandResetToDefaults.UnregisterCommand(commandresettodefaults);
            gcx.CommandCleanupFiles.UnregisterCommand(commandcleanupfiles);

            eventaggregator.GetEvent<DeviceInfoAttached>().Unsubscribe(OnDeviceInfoAttached);
            eventaggregator.GetEvent<DeviceInfoRemoved>().Unsubscribe(OnDeviceInfoRemoved);
            eventaggregator.GetEvent<AutoStartRequired>().Unsubscribe(OnAutoStartRequired);
        }

        /// <summary>
        /// Every view model goes through RegisterViewModel, whose return value is kept as the typed
        /// field. MainArenaViewModel is resolved through the Unity container rather than
        /// constructed, so its tag is set after the call. InitDeviceLists is called only once all
        /// view models are registered.
        /// </summary>
        protected override void CreateViewModels()
        {
            mConsoleViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.ConsoleViewModel() { Tag = (int)ViewModelTags.vmtConsoleViewModel });

            mMainArenaViewModel =
                RegisterViewModel(ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<MainArenaViewModel>());
            mMainArenaViewModel.Tag = (int)ViewModelTags.vmtMainArenaViewModel;

            mJalreLixViewModel = RegisterViewModel(new ComponentsWPF.ViewModels.JalreLixViewModel()
            {
                Tag = (int)ViewModelTags.vmtJalreLixViewModel
            });

            mProgrammersViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.ProgrammersViewModel()
                    { 
                        Tag = (int)ViewModelTags.vmtProgrammersViewModel
                    }
                );

            mMeasurementsViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.MeasurementsViewModel()
                {
                    Tag = (int)ViewModelTags.vmtMeasurementsViewModel
                }
                );

            mBalanceViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.BalanceViewModel()
                    { 
                        Tag = (int)ViewModelTags.vmtBalanceViewModel
                    }
                );

            mPresentationViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.PresentationViewModel()
                    {
                        Tag = (int)ViewModelTags.vmtPresentationViewModel
                    }
                );

            mMainPresenterViewModel =
                RegisterViewModel(new ComponentsWPF.ViewModels.MainPresenterViewModel()
                    { 
                        Tag = (int)ViewModelTags.vmtMainPresenterViewModel
                    }
                );

            mMainArenaViewModel.InitDeviceLists();
        }

        protected override FrameworkElement CreateMainView()
        {
            // The main view is taken from the service locator rather than constructed here.
            return ServiceLocator.Current.GetInstance<MainArenaView>();
        }

        #region Event Handlers
        // Coordinator activation and deactivation

        private void Activate(ViewModelCoordinatorBase crd)
        {
            // Re-activating the already active coordinator does nothing. Otherwise the old
            // coordinator is marked inactive and its view removed before the new view is added, so
            // the region holds only the active view. The commands whose can-execute reads
            // ActiveCoordinator or its state are refreshed. Listeners then receive the new
            // coordinator and its title.
            if(!Object.Equals(ActiveCoordinator, crd))
            {
                if(ActiveCoordinator != null)
                {
                    ActiveCoordinator.IsActive = false;
                    regionmanager.Regions["MainArenaRegionName"].Remove(ActiveCoordinator.MainView);
                }
                crd.IsActive = true;
                ActiveCoordinator = crd;
                regionmanager.Regions["MainArenaRegionName"].Add(crd.MainView);

                commandactivatearenaview.RaiseCanExecuteChanged();
                commandresettodefaults.RaiseCanExecuteChanged();
                commandupgrade.RaiseCanExecuteChanged();

                eventaggregator.GetEvent<CoordinatorChange>().Publish(crd);
                eventaggregator.GetEvent<ShellViewTitleChangedEvent>().Publish(crd.ArenaTitle);

                // One-time auto-start. Because the constructor calls Activate(this), this block
                // runs while the main coordinator is being built.
                if (AutoStartDone == false)
                {
                    AutoStartDone = true;
                    IniConfigSource cfg = ServiceLocator.Current.GetInstance<IniConfigSource>();

                    IConfig cfgsv = cfg.Configs["ShellView"];
                    string lastusedname = cfgsv.GetString("LastUsedDeviceName", "");
                    string lastuseserial = cfgsv.GetString("LastUsedDeviceSerial", "");
                    int lastusedmode = cfgsv.GetInt("LastUsedDeviceMode", -1);
                    int lastusedmodeindex = cfgsv.GetInt("LastUsedDeviceModeIndex", -1);
                    // Auto-start needs a non-blank name and serial and a mode and mode index of at
                    // least 0. The defaults ("" and -1) fail this test, so a missing entry means
                    // no auto-start.
                    if ((!string.IsNullOrWhiteSpace(lastusedname)) && (!string.IsNullOrWhiteSpace(lastuseserial)) && lastusedmode >= 0 && lastusedmodeindex >= 0)
                    {
                        DeviceInfoRegistry deviceinforegistry = ServiceLocator.Current.GetInstance<DeviceInfoRegistry>();
                        if (deviceinforegistry != null)
                        {
                            // Name and serial must both match. The loop does not stop at a match,
                            // so with several matches each one publishes again and the last
                            // match's device remains in AutoDevice.
                            foreach (DeviceInfo deviceInfo in deviceinforegistry)
                            {
                                if (deviceInfo.Name == lastusedname && deviceInfo.Serial == lastuseserial)
                                {
                                    AutoDevice = deviceInfo;
                                    AutoMode = lastusedmode;
                                    AutoModeIndex = lastusedmodeindex;
                                    // Gives the auto-started device a display name from
                                    // DeviceInfoText when no user name is set.
                                    if (string.IsNullOrWhiteSpace(AutoDevice.UserName)) AutoDevice.UserName = AutoDevice.DeviceInfoText;
                                    // Published events are handled on the publishing thread, so
                                    // OnAutoStartRequired runs from inside this call.
                                    eventaggregator.GetEvent<AutoStartRequired>().Publish(null);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void Close(ViewModelCoordinatorBase crd)
        {
            // The closing coordinator is replaced by a neighbour before it shuts down, so the
            // region never keeps a closing view.
            if(crd.IsActive)
            {
                ActivateClosestView(crd);
            }
            crd.ShutDown(null);
            commandstartselectedarena.RaiseCanExecuteChanged();
            commandupgrade.RaiseCanExecuteChanged();
        }

        private void ActivateClosestView(ViewModelCoordinatorBase crd)
        {
            // Looks for a replacement for crd in registry order. It prefers the coordinator right
            // after crd, then the last other one seen before it, then this coordinator. With the
            // order X, A, B, C, where X is this coordinator: closing B activates C, closing C
            // activates B, and closing A activates B. When crd is the only other entry, X itself
            // is activated.
            ViewModelCoordinatorBase mainarenacoordinator = this;
            ViewModelCoordinatorBase lastbutoneavailablecoordinator = this;
            ViewModelCoordinatorBase lastavailablecoordinator = this;
            int ffound = 0;

            // first search the next coordinator in the list of created coordinators
            foreach (ViewModelCoordinatorBase coordinator in coordinatorregistry)
            {
                // When crd was matched in the previous iteration, the current coordinator is its
                // successor. That successor is also written to lastbutoneavailablecoordinator by
                // the else branch before the loop breaks.
                if (ffound == 1)
                {
                    ffound = 2;
                    lastavailablecoordinator = coordinator;
                }
                if (Object.Equals(coordinator, crd))
                {
                    ffound = 1;
                }
                else
                {
                    lastbutoneavailablecoordinator = coordinator;
                }

                if (ffound == 2)
                {
                    break;
                }
            }
            // The successor is skipped when it is this coordinator. A coordinator that is not in
            // the registry leaves lastbutoneavailablecoordinator at the registry's last entry.
            if (!Object.Equals(lastavailablecoordinator, mainarenacoordinator))
            {
                Activate(lastavailablecoordinator);
            }
            else if (!Object.Equals(lastbutoneavailablecoordinator, mainarenacoordinator))
            {
                Activate(lastbutoneavailablecoordinator);
            }
            else
            {
                Activate(mainarenacoordinator);
            }
        }

        private void OnAutoStartRequired(object x)
        {
            Infrastructure.Helpers.WaitForUI();
            // AutoDevice is set only by the first-activation lookup in Activate. Without it the
            // start command is not run.
            if (AutoDevice != null)
            {
                commandstartselectedarena.Execute(null);
            }
        }

        // Production device arrival and removal

        void OnDeviceInfoRemoved(object epl)
        {
            // Payloads that are not DeviceInfo are ignored. The device is unlinked from its module
            // first; FillDeviceModes and StartSelectedArena both require a linked module, so it
            // can no longer be started.
            DeviceInfo di = epl as DeviceInfo;
            if(di != null)
            {
                di.DeviceModule = null;

                if (eventaggregator == null)
                {
                    eventaggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                }
                eventaggregator.GetEvent<ConsoleWritelineEvent>().Publish(string.Format(Infrastructure.Resources.Strings.MessageProductionDeviceRemoved, di.FullInfoText));

                mMainArenaViewModel.ProductionList.Remove(di);
                // Clears the selection so the start command's can-execute does not keep pointing
                // at a removed device.
                if(Object.Equals(di, mMainArenaViewModel.SelectedDeviceInfo))
                {
                    mMainArenaViewModel.SelectedDeviceInfo = null;
                }

                // Force exit all associated coordinators
                List<ViewModelCoordinatorBase> deletelist = new List<ViewModelCoordinatorBase>();
                // Coordinators that use the removed device are collected first and force-exited
                // afterwards. Force-exiting, which may change the registry, then does not happen
                // while the registry is being enumerated.
                foreach(ViewModelCoordinatorBase crd in coordinatorregistry)
                {
                    if(Object.Equals(crd.UsedDeviceInfo, di))
                    {
                        deletelist.Add(crd);
                    }
                }
                foreach(ViewModelCoordinatorBase crd in deletelist)
                {
                    // If the active coordinator is being removed, the main arena is shown first so
                    // the region never holds a coordinator that has exited.
                    if(crd.IsActive)
                    {
                        Activate(this);
                    }
                    crd.ForceExit(null);
                }
                commandstartselectedarena.RaiseCanExecuteChanged();
                commandupgrade.RaiseCanExecuteChanged();
            }
        }

        void OnDeviceInfoAttached(object epl)
        {
            DeviceInfo di = epl as DeviceInfo;
            AttachDeviceRequest(di);
        }
        /// <summary>
        /// Only a device that is its own, present and not yet linked is handled. Any other device
        /// produces no message and no change. Success requires a module registered under the
        /// device's name that supplies a non-blank hex file for the device's version. Only then is
        /// the device linked and added to the production list.
        /// </summary>
        internal void AttachDeviceRequest(DeviceInfo di)
        {
            if(di != null)
            {
                string msg = null;
                if(di.IsOwnDevice && di.IsDevicePresent && (!di.IsDeviceModuleLinked))
                {
                    DeviceModuleInfo dmi = ServiceLocator.Current.GetInstance<DeviceModuleRegistry>()[di.Name];
                    if(dmi != null)
                    {
                        string hexfile = dmi.DeviceModule.DeviceHEXFile(di.Version);
                        if(!string.IsNullOrWhiteSpace(hexfile))
                        {
                            di.HexFile = hexfile;
                            di.DeviceModule = dmi.DeviceModule;
                            mMainArenaViewModel.ProductionList.Add(di);
                            msg = string.Format(Infrastructure.Resources.Strings.MessageProductionDeviceFoundOk, di.Name, di.Serial, dmi.Name);
                            // The upgrade command depends on the production list count, so it is
                            // refreshed after the add.
                            commandupgrade.RaiseCanExecuteChanged();
                        }
                        else
                        {
                            // The device is not added when its module offers no hex file for its
                            // version.
                            msg = string.Format(Infrastructure.Resources.Strings.MessageProductionDeviceWrongVersion, di.Serial, di.Version);
                        }
                    }
                    else
                    {
                        msg = string.Format(Infrastructure.Resources.Strings.MessageProductionDeviceWrong, di.FullInfoText);
                    }
                }
                // msg stays null for devices skipped by the first test, so nothing is logged for
                // them.
                if(!string.IsNullOrEmpty(msg))
                {
                    if (eventaggregator == null)
                    {
                        eventaggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                    }
                    eventaggregator.GetEvent<ConsoleWritelineEvent>().Publish(msg);
                }
            }
        }
        #endregion

        #region CommandActivateArenaView
        bool CommandActivateArenaViewCanExecute(object ob)
        {
            return true;
        }

        void CommandActivateArenaViewExecute(object ob)
        {
            ViewModelCoordinatorBase crd = ob as ViewModelCoordinatorBase;
            // Activate already ignores the active coordinator. This check also skips null or
            // non-coordinator parameters.
            if(crd != null && crd.IsActive== false)
            {
                Activate(crd);
            }
        }
        #endregion

        #region CommandCloseView
        public void CloseView(ViewModelCoordinatorBase param)
        {
            // CanCloseView only allows an active coordinator, so a replacement is always chosen
            // before shutdown.
            ActivateClosestView(param);
            param.ShutDown(null);
            commandupgrade.RaiseCanExecuteChanged();
        }

        public bool CanCloseView(ViewModelCoordinatorBase param)
        {
            // The main arena itself can never be closed, and the coordinator being closed may veto
            // through CanShutDown.
            return param != null && param.IsActive && (!(param is MainArenaCoordinator)) && param.CanShutDown(null);
        }
        #endregion

        #region CommandFillDeviceModes
        bool FillDeviceModesCanExecute(object ob)
        {
            DeviceInfo di = ob as DeviceInfo;
            // Each can-execute query also refreshes the main view model's device info, including
            // with null when the parameter is not a DeviceInfo.
            mMainArenaViewModel.FillDeviceInfoRefresh(di);
            return di != null && di.CanStillLink && di.IsDeviceModuleLinked;
        }

        void FillDeviceModesExecute(object ob)
        {
            DeviceInfo di = ob as DeviceInfo;
            if(di != null && di.CanStillLink && di.IsDeviceModuleLinked)
            {
                mMainArenaViewModel.FillDeviceInfo(di);
                // Filling the device modes can change what StartSelectedArenaCanExecute sees, so
                // it is re-evaluated.
                commandstartselectedarena.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region StartSelectedArena
        bool StartSelectedArenaCanExecute(object ob)
        {
            //currently selected device
            DeviceInfo di = mMainArenaViewModel.SelectedDeviceInfo;
            // A device must be selected and linked. Beyond that, either an auto-start device is
            // pending or a device info name has been entered. GPropertyChanged re-raises this
            // check when DeviceInfoName changes.
            return (di != null && di.CanStillLink && di.IsDeviceModuleLinked &&
               (AutoDevice != null || (!string.IsNullOrWhiteSpace(mMainArenaViewModel.DeviceInfoName))));
        }

        void StartSelectedArenaExecute(object ob)
        {
            // A pending auto-start device takes precedence over the user's selection.
            DeviceInfo di = AutoDevice;
            bool autoInUse = (AutoDevice != null);
            if (autoInUse == false)
            {
                di = mMainArenaViewModel.SelectedDeviceInfo;
            }
            if (di != null && di.CanStillLink && di.IsDeviceModuleLinked)
            {
                if(AutoDevice != null || (!string.IsNullOrWhiteSpace(mMainArenaViewModel.DeviceInfoName)))
                {
                    // The mode comes from the stored auto-start mode or from the view model's
                    // current mode. AutoDevice and AutoMode are then cleared, so later starts use
                    // the manual selection. AutoModeIndex is still needed below.
                    di.IniDeviceMode = (AutoDevice != null) ? AutoMode : (int)mMainArenaViewModel.CurrentDeviceMode();
                    AutoDevice = null;
                    AutoMode = -1;
                    if (autoInUse == true)
                    {
                        di.LastUsedDeviceModeIndex = AutoModeIndex;
                    }

                    // call the right Coordinator to start the data collection
                    DeviceModeType modetype = (DeviceModeType)di.IniDeviceMode;
                    // The mode chooses the window size handed to the device coordinator. Logic1ch
                    // and Scope2ch get 16, Scope1ch gets 8 and ScopeMixed gets 32. Any other mode
                    // leaves 0.
                    int arenawindowssize = 0;
                    switch (modetype)
                    {
                        case DeviceModeType.MTLogic1ch:
                            arenawindowssize = 16;
                            break;
                        case DeviceModeType.MTScope1ch:
                            arenawindowssize = 8;
                            break;
                        case DeviceModeType.MTScope2ch:
                            arenawindowssize = 16;
                            break;
                        case DeviceModeType.MTScopeMixed:
                            arenawindowssize = 32;
                            break;
                    }

                    // The device's module builds the coordinator for this device and size. It is
                    // shown at once, and the main view model's device info is then cleared with
                    // null.
                    ViewModelCoordinatorBase crd = di.DeviceModule.GetDeviceCoordinator(di, arenawindowssize);
                    Activate(crd);
                    mMainArenaViewModel.FillDeviceInfo(null);

                    commandstartselectedarena.RaiseCanExecuteChanged();

                    // Postcondition for Preset machine reads the actual DeviceModeType and Option and publish it
                    if (autoInUse == false)
                    {
                        // For a manual start, the mode, its description and the selected index
                        // come from the main view model. They are sent through the new
                        // coordinator's own event aggregator.
                        crd.LocalEventAggregator.GetEvent<DeviceModeChanged>().Publish(
                            new Tuple<int, string, int>((int)modetype, mMainArenaViewModel.CurrentDeviceModeDescription(), mMainArenaViewModel.DeviceModeSelectedIndex));
                    }
                    else
                    {
                        // For an auto-start, the description is rebuilt from the device's option
                        // list. The work mode is set from the device's OptionsText, and the entry
                        // at the saved AutoModeIndex is used.
                        OptionList optionList = di.DeviceHardware.GetOptionList(OptionListKey.olkDeviceMode, null, true);
                        optionList.WorkMode =
                            di.DeviceHardware.GetOptionListWorkMode(OptionListKey.olkDeviceMode,
                                                          new Tuple<string>(di.OptionsText));
                        string autoModeDescipt = (string)optionList[AutoModeIndex].DisplayValue;
                        
                        crd.LocalEventAggregator.GetEvent<DeviceModeChanged>().Publish(
                            new Tuple<int, string, int>((int)modetype, autoModeDescipt, AutoModeIndex));
                    }
                }
            }
        }
        #endregion

        #region CommandHelp
        void HelpExecute(object ob)
        {
            // The parameter is the help file base name. A blank or non-string parameter does
            // nothing.
            string prm = ob as string;
            if (!string.IsNullOrWhiteSpace(prm))
            {
                // Help file for current interface language
                string helpfilename = FullHelpFileName(prm, DAQ.Properties.Settings.Default.Language);
                // Fallback order: current interface language, then "en-US", then no language at
                // all.
                if (string.IsNullOrWhiteSpace(helpfilename))
                {
                    // Help file for default ("en-US") interface language
                    helpfilename = FullHelpFileName(prm, "en-US");
                }
                if (string.IsNullOrWhiteSpace(helpfilename))
                {
                    // Help file for no interface language
                    helpfilename = FullHelpFileName(prm, "");
                }
                if (!string.IsNullOrWhiteSpace(helpfilename))
                {
                    try
                    {
                        // The file is opened by path. Any exception from starting the process is
                        // swallowed, so an unopenable help file produces no message.
                        Process process = new Process
                                              {
                                                  StartInfo = { FileName = helpfilename }
                                              };
                        process.Start();
                    }
                    catch
                    {
                    }
                }
                commandhelp.RaiseCanExecuteChanged();
            }
        }

        String FullHelpFileName(String hfilename, String lng)
        {
            // Splits a culture name into a language and a region part. For "en-US", suf1 is "en"
            // (characters 0–1) and suf2 is "US" (characters 3–4). A name of 2 to 4 characters
            // yields only suf1, and an empty name yields neither. The relative "..\doc\" folder is
            // tried before "doc\".
            String suf1 = "";
            String suf2 = "";
            String fname = null;
            if (lng.Length >= 2)
            {
                suf1 = lng.Substring(0, 2);
            }
            if (lng.Length >= 5)
            {
                suf2 = lng.Substring(3, 2);
            }
            if (suf2 != "")
            {
                fname = CheckHelpFilePath("..\\doc\\", hfilename, suf1, suf2);
                if (fname == null)
                {
                    fname = CheckHelpFilePath("doc\\", hfilename, suf1, suf2);
                }
                // With a region part, the result is returned even when null. The plain unsuffixed
                // file is only reached later, by HelpExecute's final call with "".
                return fname;
            }
            else if (suf1 != "")
            {
                fname = CheckHelpFilePath("..\\doc\\", hfilename, suf1, "");
                if (fname == null)
                {
                    fname = CheckHelpFilePath("doc\\", hfilename, suf1, "");
                }
                return fname;
            }

            fname = CheckHelpFilePath("..\\doc\\", hfilename, "", "");
            if (fname == null)
            {
                fname = CheckHelpFilePath("doc\\", hfilename, "", "");
            }
            return fname;
        }
        String CheckHelpFilePath(String pth, String hfilename, String suf1 = "", String suf2 = "")
        {
            // Returns the first existing candidate in a fixed order. For pth "doc\", name "Main",
            // suf1 "de" and suf2 "DE", the order starts with the region folder:
            // doc\de_DE\Main.de_DE.pdf, doc\de_DE\Main.de.pdf, doc\de_DE\Main.pdf.
            String s;
            if (suf2 != "")
            {
                s = String.Format("{3}{1}_{2}\\{0}.{1}_{2}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{3}{1}_{2}\\{0}.{1}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{3}{1}_{2}\\{0}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }

                // It then tries the language folder: doc\de\Main.de_DE.pdf, doc\de\Main.de.pdf,
                // doc\de\Main.pdf.
                s = String.Format("{3}{1}\\{0}.{1}_{2}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{3}{1}\\{0}.{1}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{3}{1}\\{0}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }

                // Last come the root folder's suffixed names: doc\Main.de_DE.pdf, then
                // doc\Main.de.pdf. The unsuffixed doc\Main.pdf is not tried in this branch.
                s = String.Format("{3}{0}.{1}_{2}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{3}{0}.{1}.pdf", hfilename, suf1, suf2, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                return null;
            }
            else if (suf1 != "")
            {
                // With only a language part, for suf1 "en": doc\en\Main.en.pdf, doc\en\Main.pdf,
                // then doc\Main.en.pdf.
                s = String.Format("{2}{1}\\{0}.{1}.pdf", hfilename, suf1, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                s = String.Format("{2}{1}\\{0}.pdf", hfilename, suf1, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }

                s = String.Format("{2}{0}.{1}.pdf", hfilename, suf1, pth);
                if (System.IO.File.Exists(s))
                {
                    return s;
                }
                return null;
            }

            // With no suffixes, only pth plus name plus ".pdf" is checked.
            s = String.Format("{1}{0}.pdf", hfilename, pth);
            if (System.IO.File.Exists(s))
            {
                return s;
            }
            return null;
        }
        #endregion

        #region Language Set
        // Set Language
        private bool LanguageCanExecute(object ob)
        {
            // Changing language ends with a forced exit, so it is allowed only while every
            // participant of the global force-exit composite command allows it.
            return GlobalCommands.CommandForceExit.CanExecute(null);
        }

        private void LanguageExecute(object ob)
        {
            string lng = ob as string;
            if ((!String.IsNullOrWhiteSpace(lng)) && GlobalCommands.CommandForceExit.CanExecute(null))
            {
                // The user is asked to confirm, with the language shown by its native name.
                // GetCultureInfo throws for an unknown culture name before the question appears.
                string ss = string.Format(Infrastructure.Resources.Strings.MsgBoxQuestionSetLanguage, System.Globalization.CultureInfo.GetCultureInfo(lng).NativeName);
                if (MessageBox.Show(ss, Infrastructure.Resources.Strings.MsgBoxTitleQuestion, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The resource culture and the saved setting are updated before the forced exit.
                // The saved Language setting is the one HelpExecute reads first.
                Infrastructure.Resources.Strings.Culture = System.Globalization.CultureInfo.GetCultureInfo(lng);
                DAQ.Properties.Settings.Default.Language = lng;
                DAQ.Properties.Settings.Default.Save();
                GlobalCommands.CommandForceExit.Execute(null);
            }
        }
        #endregion

        #region Upgrader Tool
        // Upgrader Tool

        private bool UpgradeCanExecute()
        {
            // Upgrading requires exactly one device in the production list and exactly one
            // registered coordinator.
            return mMainArenaViewModel.ProductionList.Count == 1 && coordinatorregistry.Count == 1;
        }

        private void UpgradeExecute()
        {
            // Re-checked because Execute can be called without a prior can-execute query.
            if(UpgradeCanExecute())
            {
                //currently available device for updating
                DeviceInfo di = mMainArenaViewModel.ProductionList[0];
                string serialtoupgrade = di.Serial;

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".upg";
                string filter = Infrastructure.Resources.Strings.FileFilterUpgradeDescription +
                    "(*.upg)|*.upg";
                filter += "|" + Strings.FileFilterAllDescription + "(*.*)|*.*";
                dlg.Filter = filter;
                dlg.Title = Infrastructure.Resources.Strings.FileDialogTitleOpenUpgrade;

                if(dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    // The upgrade file is validated against the serial of the single production
                    // device.
                    UpgradeDevice upgradedevice = new UpgradeDevice(serialtoupgrade, filename);
                    if(upgradedevice.IsValid)
                    {
                        // The device info takes the name, mode and RAM size from the upgrade file.
                        // These values are written to the device with progress reports through
                        // ProgressMessage.
                        di.Name = upgradedevice.DeviceName;
                        di.Mode = upgradedevice.Mode;
                        di.RamSize = upgradedevice.RamSize;
                        di.WriteCyEEPROMinfo(this.ProgressMessage);
                        // After writing, the device is taken out of the production list and the
                        // selection is cleared, just as on removal.
                        mMainArenaViewModel.ProductionList.Remove(di);
                        if(Object.Equals(di, mMainArenaViewModel.SelectedDeviceInfo))
                        {
                            mMainArenaViewModel.SelectedDeviceInfo = null;
                        }
                        ProgressMessage(Infrastructure.Resources.Strings.MessageUpgradeDone);
                        MessageBox.Show(Infrastructure.Resources.Strings.MsgBoxUpgradeDone, Infrastructure.Resources.Strings.MsgBoxTitleWarning, MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show(upgradedevice.Message, Infrastructure.Resources.Strings.MsgBoxTitleError, MessageBoxButton.OK);
                    }
                }
            }

            // Raised on every path, including a cancelled dialog or a failed check.
            commandupgrade.RaiseCanExecuteChanged();
        }

        private void ProgressMessage(String pmsg)
        {
            // The text is published on this coordinator's own event aggregator, and WaitForUI is
            // called after each message.
            LocalEventAggregator.GetEvent<DeviceStatusTextChangedEvent>().Publish(pmsg);
            Infrastructure.Helpers.WaitForUI();
        }
        #endregion

        #region Show About Window
        // About Window

        private void AboutExecute()
        {
            // The static CurrentCoordinator is set only while AboutViewModel is constructed and is
            // cleared right after, before the modal dialog opens.
            ViewModelBase.CurrentCoordinator = this;
            ViewModels.AboutViewModel vm = new ViewModels.AboutViewModel();
            ViewModelBase.CurrentCoordinator = null;
            Views.AboutView aboutView = new Views.AboutView();
            aboutView.DataContext = vm;
            aboutView.ShowDialog();

            commandabout.RaiseCanExecuteChanged();
        }
        #endregion

        #region ResetToDefaults
        private bool ResetToDefaultsCanExecute()
        {
            ViewModelCoordinatorBase crd = ActiveCoordinator;
            // Only a coordinator other than the main arena can reset, and only while it is active
            // and CanResetToDefaults agrees.
            return crd != null && (!Object.Equals(crd, this)) && crd.IsActive && crd.CanResetToDefaults(null);
        }

        private void ResetToDefaultsExecute()
        {
            ViewModelCoordinatorBase crd= ActiveCoordinator;
            // The same test is repeated at execution time, because the active coordinator may have
            // changed since the last can-execute query.
            if (crd != null && (!Object.Equals(crd, this)) && crd.IsActive && crd.CanResetToDefaults(null))
            {
                crd.ResetToDefaults(null);
            }
        }
        #endregion

        #region CleanupFiles
        private bool CleanupFilesCanExecute()
        {
            return true;
        }

        private void CleanupFilesExecute()
        {
            if (CleanupFilesCanExecute())
            {
                // Nothing is deleted unless the user answers Yes.
                if (MessageBox.Show(Infrastructure.Resources.Strings.MsgBoxQuestionCleanupFiles, Infrastructure.Resources.Strings.MsgBoxTitleQuestion, MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Files matching these four patterns in CommonDataSubpath are deleted. The custom
                // colors are then reset with null.
                Infrastructure.Helpers.DeleteFiles(ViewModelCoordinatorBase.CommonDataSubpath, "*.dqo");
                Infrastructure.Helpers.DeleteFiles(ViewModelCoordinatorBase.CommonDataSubpath, "*.dql");
                Infrastructure.Helpers.DeleteFiles(ViewModelCoordinatorBase.CommonDataSubpath, "*.dqs");
                Infrastructure.Helpers.DeleteFiles(ViewModelCoordinatorBase.CommonDataSubpath, "*.ini");
                Infrastructure.Helpers.SetCustomColors(null);

                commandcleanupfiles.RaiseCanExecuteChanged();
                MessageBox.Show(Infrastructure.Resources.Strings.MsgBoxCleanupDone, Infrastructure.Resources.Strings.MsgBoxTitleInfo, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        #region Commands Exit and ForceExit
        private bool ExitCanExecute()
        {
            return true;
        }

        private void ExitExecute()
        {           
            // The flag is set before the quit message is posted, so code that runs during shutdown
            // can see it.
            RequestToExitPending = true;
            PostQuitMessage(0);
        }
        #endregion

        /// <summary>
        /// The main arena has no options to enable or disable.
        /// </summary>
        public override void SetupAllOptions(bool enable)
        {
        }

        #region Override ViewModelCoordinatorBase
        public override void OnTabPanelChanged(int oldpanel, int newpanel)
        {
            // The field is assigned only in this class's constructor body, so it is checked before
            // use.
            if (commandstartselectedarena != null)
            {
                commandstartselectedarena.RaiseCanExecuteChanged();
            }
        }

        public override void GPropertyChanged(string pname)
        {
            // StartSelectedArenaCanExecute reads DeviceInfoName, so only that property's changes
            // re-evaluate the start command.
            if (pname == "DeviceInfoName")
            {
                commandstartselectedarena.RaiseCanExecuteChanged();
            }
        }
        #endregion
    }
}
