/*
 * Manages the digital channels of one device view: a fixed list of hardware channel view models
 * plus user-created interpreters, split into active and inactive lists that the view binds to.
 * Global commands registered in the constructor add, remove, reorder and restyle channels, and
 * create, edit, activate and delete interpreters. Each command keeps the active, inactive and
 * interpreter lists consistent and raises the matching property and aggregator events. Display
 * order and activity are persisted in the option bag as PinID arrays whose names include the
 * channel count; WriteSequences writes them and ReadOptions rebuilds the lists from them through
 * SyncLists. View code registers list boxes per client instance through InitViewInterface and
 * forwards resize and drag events, from which row heights are computed and published. Cursor moves
 * read one sample word of the measure's digital buffer and hand each channel its bit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Commands;
using Infrastructure.Resources;
using Infrastructure.Calculations;
using Infrastructure.ExternalHelpers;
using Infrastructure.Interfaces;
using CursorType = Infrastructure.CursorType;


namespace ComponentsWPF.Device.ViewModels
{

    /// <summary>View model to handle list of digital channels.</summary>
    public class DigitalChannelListViewModel : ViewModelBase
    {
        #region Private

        /// <summary>
        /// Row heights used by RecalculateItemHeights. When every row fits at the minimum height,
        /// the rows stretch to fill the list box; otherwise each row gets the best height and the
        /// list scrolls. Both values are 25, so the scrolling case always yields exactly 25.
        /// </summary>
        private static readonly double ListItemMinHeight = 25.0;
        private static readonly double ListItemBestHeight = 25.0;

        private const int defaultinitiallistlength = 0;
        /// <summary>
        /// Overwritten with the channel count in the constructor. After that it only serves as the
        /// capacity hint for new channel lists.
        /// </summary>
        private int initiallistlength = 16;

        /// <summary>
        /// Number of view instances that can register list boxes through InitViewInterface. Every
        /// per-instance array below has this length and is indexed by the inst argument.
        /// </summary>
        private const int ClientIDCount = 3;
        /// <summary>
        /// Two levels, indexed 0 and 1 in every per-level array and selected by CurrentLevel.
        /// </summary>
        private const int LevelsCount = 2;
        /// <summary>
        /// Extra units subtracted from the available list height, so computed rows do not fill the
        /// box completely.
        /// </summary>
        private const int ListBoxSafetyMargin = 2;

        /// <summary>
        /// Command instances are built in the constructor only when a coordinator exists. Each is
        /// registered on the matching GlobalCommandsProxy command and unregistered in
        /// DeregisterComponents.
        /// </summary>
        private CoordinatorDelegateCommand<object> commandlevel1 = null;
        private CoordinatorDelegateCommand<object> commandlevel2 = null;
        private CoordinatorDelegateCommand<object> commanddigitalchanneledgechange = null;
        private CoordinatorDelegateCommand<object> commanddigitalchannelpatternchange = null;
        private CoordinatorDelegateCommand<object> commanddigitalchannelcolorchange = null;
        private CoordinatorDelegateCommand<object> commandadddigitalchannel = null;
        private CoordinatorRelayCommand<DigitalChannelViewModel> commandremovedigitalchannel = null;
        private CoordinatorDelegateCommand<object> commandremoveinterpreter = null;
        private CoordinatorDelegateCommand<object> commandmoveupdigitalchannel = null;
        private CoordinatorDelegateCommand<object> commandmovedowndigitalchannel = null;
        private CoordinatorDelegateCommand commandresettodefaultsdigitalchannels = null;
        private CoordinatorDelegateCommand<object> commandnewdigitalchannelinterpreter = null;
        private CoordinatorDelegateCommand<object> commandeditdigitalchannelinterpreter = null;
        private CoordinatorDelegateCommand<object> commandadddigitalchannelinterpreter = null;

        /// <summary>
        /// Holds 0 or 1 and is persisted as Initialized8Channels. NewChannelsCount loads defaults
        /// for a reduced channel layout only while it is 0, then sets it to 1.
        /// </summary>
        private int Initialized8ChannelsMode = 0;
        /// <summary>
        /// Number of pattern-generator channels at the end of the channel list. Together with the
        /// channel count it decides whether NewChannelsCount rebuilds anything.
        /// </summary>
        public int PGChannelsCount = 0;

        /// <summary>
        /// Hardware channels in pin order, so element i stands for pin i. SyncLists and
        /// OnCursorPositionMoved index it directly.
        /// </summary>
        private List<DigitalChannelViewModel> DigitalChannelList;

        /// <summary>
        /// One flag per pin number up to 100. Slots below FirstInterpreterSlot belong to hardware
        /// channels and are never handed out, so an interpreter pin never clashes with a channel
        /// index.
        /// </summary>
        private bool[] InterpreterSlots;
        /// <summary>
        /// Equals the channel count. Pin IDs at or above it are treated as interpreters by
        /// SyncLists and GetFreeInterpreterSlotNumber.
        /// </summary>
        private int FirstInterpreterSlot = 0;


        private OptionList _levelconditionlist;

        /// <summary>
        /// First visible item per level, exposed as FirstVItem and FirstVItem2.
        /// </summary>
        DigitalChannelViewModel[] firstitems = new DigitalChannelViewModel[LevelsCount];
        private bool _logicoptionsenabled = false;
        private bool _scopeoptionsenabled = false;

        /// <summary>
        /// Per-instance view objects and last known list box sizes, filled by InitViewInterface and
        /// OnRecalculateItemHeights. Only the first-level sizes feed the height calculation.
        /// </summary>
        Grid[] GridContainerL1 = new Grid[ClientIDCount];
        Grid[] GridContainerL2 = new Grid[ClientIDCount];
        ListBox[] DigitalChannelsListBoxL1 = new ListBox[ClientIDCount];
        ListBox[] DigitalChannelsListBoxL2 = new ListBox[ClientIDCount];
        Size[] ListBoxSizeL1 = new Size[ClientIDCount];
        Size[] ListBoxSizeL2 = new Size[ClientIDCount];

        /// <summary>
        /// Per-level settings backing the L1 and L2 properties. Each change is also written through
        /// SetOption, with the level as index.
        /// </summary>
        private int[] _levelconditionselectedindex = new int[LevelsCount];
        private int[] _edgestoskip = new int[LevelsCount];
        private int[] _patternwidth = new int[LevelsCount];
        /// <summary>
        /// Channel count given to the constructor. SetDefaults compares the current count against
        /// it to recognise a reduced layout.
        /// </summary>
        public int MaxChannels = 0;

        /// <summary>
        /// Row heights for instance 0 and instance 1. Instance 2 has no height of its own.
        /// </summary>
        private double _itemheight = 0.0;
        private double _itemheight1 = 0.0;

        /// <summary>
        /// List box that started the current drag. It is non-null only between PreviewMouseMove
        /// starting a drag and Drop ending it.
        /// </summary>
        private ListBox CurrentListBox;
        private Measure UsedMeasure;
        /// <summary>
        /// One int per sample from the measure. OnCursorPositionMoved reads bit i of a sample as
        /// the state of channel i.
        /// </summary>
        private int[] DigitalBuffer;

        /// <summary>
        /// InterpreterList holds every interpreter, active or not, and InActiveInterpreterList
        /// holds the inactive subset. Active interpreters sit in ActiveDigitalChannelList alongside
        /// hardware channels, while InActiveDigitalChannelList holds hardware channels only.
        /// </summary>
        private ObservableCollection<DigitalChannelViewModel> _interpreterlist;
        private ObservableCollection<DigitalChannelViewModel> _activedigitalchannellist;
        private ObservableCollection<DigitalChannelViewModel> _inactivedigitalchannellist;
        private ObservableCollection<DigitalChannelViewModel> _inactiveinterpreterlist;

        /// <summary>
        /// Selected level, 0 for the first and 1 for the second. It chooses the Header text and is
        /// stored as the CurrentLevel option.
        /// </summary>
        private int _currentlevel = 0;

        /// <summary>Constructor.</summary>
        public DigitalChannelListViewModel(int tg, int chcnt, int pgcnt) : base(tg)
        {
            // The channel count also fixes the first interpreter slot, so with 16 channels
            // interpreters get pin numbers from 16 up.
            MaxChannels = FirstInterpreterSlot = initiallistlength = chcnt;
            PGChannelsCount = pgcnt;

            List<DigitalChannelViewModel> digitalchannellist = new List<DigitalChannelViewModel>(initiallistlength);

            // Channels and commands exist only with a coordinator. Without one the channel list
            // stays empty and no command is created or registered.
            if (Coordinator != null)
            {
                for (int i = 0; i < initiallistlength; i++)
                {
                    // The last pgcnt channels are built with the pattern-generator flag. For
                    // example, chcnt 16 and pgcnt 4 flags indices 12 to 15, as NewChannelsCount
                    // does.
                    if (i >= initiallistlength - pgcnt)
                        digitalchannellist.Add(new DigitalChannelViewModel(i + 1, i, this, true));
                    else
                        digitalchannellist.Add(new DigitalChannelViewModel(i + 1, i, this, false));
                }

                // SetupDependencies later switches this list's WorkMode according to the logic and
                // scope flags.
                LevelConditionList = Coordinator.GetOptionList(OptionListKey.olkLevelCondition);

                commandlevel1 = new CoordinatorDelegateCommand<object>(Coordinator, CommandLevel1Execute, CommandLevel1CanExecute);
                commandlevel2 = new CoordinatorDelegateCommand<object>(Coordinator, CommandLevel2Execute, CommandLevel2CanExecute);
                commanddigitalchanneledgechange = new CoordinatorDelegateCommand<object>(Coordinator, CommandDigitalChannelEdgeChangeExecute, CommandDigitalChannelEdgeChangeCanExecute);
                commanddigitalchannelpatternchange = new CoordinatorDelegateCommand<object>(Coordinator, CommandDigitalChannelPatternChangeExecute, CommandDigitalChannelPatternChangeCanExecute);
                commanddigitalchannelcolorchange = new CoordinatorDelegateCommand<object>(Coordinator, CommandDigitalChannelColorChangeExecute, CommandDigitalChannelColorChangeCanExecute);
                commandadddigitalchannel = new CoordinatorDelegateCommand<object>(Coordinator, CommandAddDigitalChannelExecute, CommandAddDigitalChannelCanExecute);
                commandremovedigitalchannel = new CoordinatorRelayCommand<DigitalChannelViewModel>(Coordinator, CommandRemoveDigitalChannelExecute, CommandRemoveDigitalChannelCanExecute);
                commandremoveinterpreter = new CoordinatorDelegateCommand<object>(Coordinator, CommandRemoveInterpreterExecute, CommandRemoveInterpreterCanExecute);
                commandmoveupdigitalchannel = new CoordinatorDelegateCommand<object>(Coordinator, CommandMoveUpDigitalChannelExecute, CommandMoveUpDigitalChannelCanExecute);
                commandmovedowndigitalchannel = new CoordinatorDelegateCommand<object>(Coordinator, CommandMoveDownDigitalChannelExecute, CommandMoveDownDigitalChannelCanExecute);
                commandresettodefaultsdigitalchannels = new CoordinatorDelegateCommand(Coordinator, CommandResetToDefaultsDigitalChannelsExecute, CommandResetToDefaultsDigitalChannelsCanExecute);

                commandnewdigitalchannelinterpreter = new CoordinatorDelegateCommand<object>(Coordinator, CommandNewDigitalChannelInterpreterExecute, CommandNewDigitalChannelInterpreterCanExecute);
                commandeditdigitalchannelinterpreter = new CoordinatorDelegateCommand<object>(Coordinator, CommandEditDigitalChannelInterpreterExecute, CommandEditDigitalChannelInterpreterCanExecute);
                commandadddigitalchannelinterpreter = new CoordinatorDelegateCommand<object>(Coordinator, CommandAddDigitalChannelInterpreterExecute, CommandAddDigitalChannelInterpreterCanExecute);
            }

            DigitalChannelList = digitalchannellist;
            // Interpreters start empty; ReadOptions rebuilds them from the option bag.
            InterpreterList = new ObservableCollection<DigitalChannelViewModel>();
            InActiveInterpreterList = new ObservableCollection<DigitalChannelViewModel>();

            // All slots start free. With 100 slots and 16 channels, at most 84 interpreters fit,
            // on pins 16 to 99.
            InterpreterSlots = new bool[100];
            for (int i = 0; i < 100; i++)
                InterpreterSlots[i] = false;

            if (Coordinator != null)
            {
                // Registering on the shared proxy lets global command bindings reach this
                // instance's handlers.
                GlobalCommandsProxy cb = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
                cb.CommandLevel1.RegisterCommand(commandlevel1);
                cb.CommandLevel2.RegisterCommand(commandlevel2);
                cb.CommandDigitalChannelEdgeChange.RegisterCommand(commanddigitalchanneledgechange);
                cb.CommandDigitalChannelPatternChange.RegisterCommand(commanddigitalchannelpatternchange);
                cb.CommandDigitalChannelColorChange.RegisterCommand(commanddigitalchannelcolorchange);
                cb.CommandAddDigitalChannel.RegisterCommand(commandadddigitalchannel);
                cb.CommandRemoveDigitalChannel.RegisterCommand(commandremovedigitalchannel);
                cb.CommandRemoveInterpreter.RegisterCommand(commandremoveinterpreter);
                cb.CommandMoveUpDigitalChannel.RegisterCommand(commandmoveupdigitalchannel);
                cb.CommandMoveDownDigitalChannel.RegisterCommand(commandmovedowndigitalchannel);
                cb.CommandResetToDefaultsDigitalChannels.RegisterCommand(commandresettodefaultsdigitalchannels);

                cb.CommandNewDigitalChannelInterpreter.RegisterCommand(commandnewdigitalchannelinterpreter);
                cb.CommandEditDigitalChannelInterpreter.RegisterCommand(commandeditdigitalchannelinterpreter);
                cb.CommandAddDigitalChannelInterpreter.RegisterCommand(commandadddigitalchannelinterpreter);

                // Subscribed with keepSubscriberReferenceAlive set to true, so the aggregator
                // holds a strong reference until DeregisterComponents unsubscribes.
                Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Subscribe(OnCursorPositionMoved, true);
            }

            // Setting ItemHeight publishes the height for instance 0 through the coordinator's
            // aggregator.
            ItemHeight = ListItemBestHeight;
            CurrentListBox = null;

            /* IMPORTANT: manual initialization to the base list once */
            Initialized8ChannelsMode = 0;
        }

        /// <summary>Deregister from CommandBinding.</summary>
        public override void DeregisterComponents()
        {
            // Mirrors the constructor's registrations, so the shared proxy drops this instance's
            // commands and the strong event subscription is released.
            GlobalCommandsProxy cb = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            cb.CommandLevel1.UnregisterCommand(commandlevel1);
            cb.CommandLevel2.UnregisterCommand(commandlevel2);
            cb.CommandDigitalChannelEdgeChange.UnregisterCommand(commanddigitalchanneledgechange);
            cb.CommandDigitalChannelPatternChange.UnregisterCommand(commanddigitalchannelpatternchange);
            cb.CommandDigitalChannelColorChange.UnregisterCommand(commanddigitalchannelcolorchange);
            cb.CommandAddDigitalChannel.UnregisterCommand(commandadddigitalchannel);
            cb.CommandRemoveDigitalChannel.UnregisterCommand(commandremovedigitalchannel);
            cb.CommandRemoveInterpreter.UnregisterCommand(commandremoveinterpreter);
            cb.CommandMoveUpDigitalChannel.UnregisterCommand(commandmoveupdigitalchannel);
            cb.CommandMoveDownDigitalChannel.UnregisterCommand(commandmovedowndigitalchannel);
            cb.CommandResetToDefaultsDigitalChannels.UnregisterCommand(commandresettodefaultsdigitalchannels);

            cb.CommandNewDigitalChannelInterpreter.UnregisterCommand(commandnewdigitalchannelinterpreter);
            cb.CommandEditDigitalChannelInterpreter.UnregisterCommand(commandeditdigitalchannelinterpreter);
            cb.CommandAddDigitalChannelInterpreter.UnregisterCommand(commandadddigitalchannelinterpreter);

            Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Unsubscribe(OnCursorPositionMoved);

            base.DeregisterComponents();
        }
        #endregion


        #region Public

        /// <summary>Getter for the acquisition sampling rate.</summary>
        public double SamplingRate
        {
            get
            {
                try {
                    // Any exception returns 0.0, including the NullReferenceException raised while
                    // UsedMeasure is still null before InitFromMeasure.
                    return UsedMeasure.SamplingRate;
                }
                catch (Exception) {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Cursor group this list follows. OnCursorPositionMoved accepts moves from this group or
        /// from a null group.
        /// </summary>
        public CursorGroup UsedCursorGroup { get; set; }

        /// <summary>Getter/Setter for the Level Condition option list.</summary>
        public OptionList LevelConditionList
        {
            get { return _levelconditionlist; }
            private set {
                _levelconditionlist = value;
                RaisePropertyChanged("LevelConditionList");
            }
        }


        /// <summary>Getter/Setter for the LogicOptionsEnabled flag.</summary>
        public bool LogicOptionsEnabled
        {
            get { return _logicoptionsenabled; }
            // A change of either this flag or ScopeOptionsEnabled reselects the level-condition
            // work mode through SetupDependencies.
            set {
                if (_logicoptionsenabled != value)
                {
                    _logicoptionsenabled = value;
                    RaisePropertyChanged("LogicOptionsEnabled");
                    SetupDependencies("LogicOptionsEnabled");
                }
            }
        }


        /// <summary>Getter/Setter for the ScopeOptionsEnabled flag.</summary>
        public bool ScopeOptionsEnabled
        {
            get { return _scopeoptionsenabled; }
            set {
                if (_scopeoptionsenabled != value)
                {
                    _scopeoptionsenabled = value;
                    RaisePropertyChanged("ScopeOptionsEnabled");
                    SetupDependencies("ScopeOptionsEnabled");
                }
            }
        }


        /// <summary>Getter/Setter for the global Item height.</summary>
        public double ItemHeight
        {
            get { return _itemheight; }
            // Publishes a (0, height) tuple only when the value changes, so equal recalculations
            // send no event.
            set {
                if (_itemheight != value)
                {
                    _itemheight = value;
                    RaisePropertyChanged("ItemHeight");
                    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().
                                Publish(new Tuple<int, double>(0, ItemHeight));
                }
            }
        }
        public double ItemHeight1
        {
            get { return _itemheight1; }
            // Same as ItemHeight but for instance 1, published with index 1.
            set
            {
                if (_itemheight1 != value)
                {
                    _itemheight1 = value;
                    RaisePropertyChanged("ItemHeight1");
                    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().
                                Publish(new Tuple<int, double>(1, ItemHeight1));
                }
            }
        }


        /// <summary>Getter/Setter for the first visible item.</summary>
        public DigitalChannelViewModel FirstVItem
        {
            get { return firstitems[0]; }
            // Compares by reference. A new first visible item tells aggregator subscribers that
            // the visible channels changed.
            set {
                if (firstitems[0] != value)
                {
                    firstitems[0] = value;
                    RaisePropertyChanged("FirstVItem");
                    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
                }
            }
        }
        public DigitalChannelViewModel FirstVItem2
        {
            get { return firstitems[1]; }
            // Second-level counterpart of FirstVItem, stored in firstitems[1].
            set
            {
                if (firstitems[1] != value)
                {
                    firstitems[1] = value;
                    RaisePropertyChanged("FirstVItem2");
                    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
                }
            }
        }

        /// <summary>Getter/Setter for the DigitalChannelLevelCondition.</summary>
        public int LevelConditionSelectedIndexL1
        {
            get { return _levelconditionselectedindex[0]; }
            // A change is also stored as option LevelCondition with index 0; index 1 belongs to
            // LevelConditionSelectedIndexL2.
            set {
                if (! Object.Equals(_levelconditionselectedindex[0], value))
                {
                    _levelconditionselectedindex[0] = value;
                    RaisePropertyChanged("LevelConditionSelectedIndexL1");
                    SetOption("LevelCondition", 0, LevelConditionSelectedIndexL1);
                }
            }
        }
        public int LevelConditionSelectedIndexL2
        {
            get { return _levelconditionselectedindex[1]; }
            set
            {
                if (!Object.Equals(_levelconditionselectedindex[1], value))
                {
                    _levelconditionselectedindex[1] = value;
                    RaisePropertyChanged("LevelConditionSelectedIndexL2");
                    SetOption("LevelCondition", 1, LevelConditionSelectedIndexL2);
                }
            }
        }


        /// <summary>Getter/Setter for the edges to skip for the DigitalChannelList Interpreter.</summary>
        public int EdgesToSkipL1
        {
            get { return _edgestoskip[0]; }
            // Stored as LevelEdgesToSkip index 0 on change; the L2 property uses index 1.
            set {
                if (_edgestoskip[0] != value)
                {
                    _edgestoskip[0] = value;
                    RaisePropertyChanged("EdgesToSkipL1");
                    SetOption("LevelEdgesToSkip", 0, EdgesToSkipL1);
                }
            }
        }
        public int EdgesToSkipL2
        {
            get { return _edgestoskip[1]; }
            set
            {
                if (_edgestoskip[1] != value)
                {
                    _edgestoskip[1] = value;
                    RaisePropertyChanged("EdgesToSkipL2");
                    SetOption("LevelEdgesToSkip", 1, EdgesToSkipL2);
                }
            }
        }


        /// <summary>Getter/Setter for the pattern width for the DigitalChannelList Interpreter.</summary>
        public int PatternWidthL1
        {
            get { return _patternwidth[0]; }
            // Stored as LevelPatternWidth index 0 on change; the L2 property uses index 1.
            set {
                if (_patternwidth[0] != value)
                {
                    _patternwidth[0] = value;
                    RaisePropertyChanged("PatternWidthL1");
                    SetOption("LevelPatternWidth", 0, PatternWidthL1);
                }
            }
        }
        public int PatternWidthL2
        {
            get { return _patternwidth[1]; }
            set
            {
                if (_patternwidth[1] != value)
                {
                    _patternwidth[1] = value;
                    RaisePropertyChanged("PatternWidthL2");
                    SetOption("LevelPatternWidth", 1, PatternWidthL2);
                }
            }
        }


        /// <summary>Getter/Setter for the Interpreter list (to pick edit remove).</summary>
        public ObservableCollection<DigitalChannelViewModel> InterpreterList
        {
            get { return _interpreterlist; }
            // Only a new collection reference raises the notification. Item changes are reported
            // by the ObservableCollection itself.
            private set {
                if (_interpreterlist != value)
                {
                    _interpreterlist = value;
                    RaisePropertyChanged("InterpreterList");
                }
            }
        }


        /// <summary>Getter/Setter for the active digital channel list.</summary>
        public ObservableCollection<DigitalChannelViewModel> ActiveDigitalChannelList
        {
            get { return _activedigitalchannellist; }
            // Only a new reference raises the notification, which is why ForceListChanged passes
            // the property through null.
            private set {
                if (_activedigitalchannellist != value)
                {
                    _activedigitalchannellist = value;
                    RaisePropertyChanged("ActiveDigitalChannelList");
                }
            }
        }


        /// <summary>Getter/Setter for the inactive digital channel list.</summary>
        public ObservableCollection<DigitalChannelViewModel> InActiveDigitalChannelList
        {
            get { return _inactivedigitalchannellist; }
            private set {
                if (_inactivedigitalchannellist != value)
                {
                    _inactivedigitalchannellist = value;
                    RaisePropertyChanged("InActiveDigitalChannelList");
                }
            }
        }
        public ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList
        {
            get { return _inactiveinterpreterlist; }
            private set {
                if (_inactiveinterpreterlist != value)
                {
                    _inactiveinterpreterlist = value;
                    RaisePropertyChanged("InActiveInterpreterList");
                }
            }
        }


        /// <summary>Getter/Setter for the current level.</summary>
        public int CurrentLevel
        {
            get { return _currentlevel; }
            // A new level raises CurrentLevel and Header, rebinds the active list and recomputes
            // row heights through ForceListChanged, then stores the level.
            set {
                if (_currentlevel != value)
                {
                    _currentlevel = value;
                    RaisePropertyChanged("CurrentLevel", "Header");
                    ForceListChanged();
                    SetOption("CurrentLevel", CurrentLevel);
                }
            }
        }


        public String Header
        { get { return (_currentlevel == 0 ? Strings.DigitalChannnelsHeaderTextL1 : Strings.DigitalChannnelsHeaderTextL2); } }


        public Boolean InActivePresent
        { get { return InActiveDigitalChannelList.Count > 0; } }


        public Boolean InterpreterPresent
        { get { return InterpreterList.Count > 0; } }


        public Boolean InActiveInterpreterPresent
        { get { return InActiveInterpreterList.Count > 0; } }


        /// <summary>Initialize view interface.</summary>
        public void InitViewInterface(int inst, Grid cgrid1, ListBox lb1, Grid cgrid2, ListBox lb2)
        {
            // inst must be 0 to 2. The first-level list box is required, since its actual size is
            // read at once; the second may be null.
            GridContainerL1[inst] = cgrid1;
            GridContainerL2[inst] = cgrid2;
            DigitalChannelsListBoxL1[inst] = lb1;
            DigitalChannelsListBoxL2[inst] = lb2;
            // Actual sizes are zero until layout has run. OnRecalculateItemHeights replaces them
            // on each resize.
            ListBoxSizeL1[inst] = new Size(DigitalChannelsListBoxL1[inst].ActualWidth, DigitalChannelsListBoxL1[inst].ActualHeight);
            if (DigitalChannelsListBoxL2[inst] != null)
                ListBoxSizeL2[inst] = new Size(DigitalChannelsListBoxL2[inst].ActualWidth, DigitalChannelsListBoxL2[inst].ActualHeight);
        }


        /// <summary>Return the scroll viewer.</summary>
        public ScrollViewer DigitalChannelsScrollViewer(int inst)
        {
            // Returns null when no first-level list box was registered for inst.
            if (DigitalChannelsListBoxL1[inst] != null)
                return DigitalChannelsListBoxL1[inst].GetScrollViewer();
            else
                return null;
        }


        /// <summary>Make item visible.</summary>
        public void MakeItemVisible(int inst, DigitalChannelViewModel dchn)
        {
            // Scrolls only the first-level list box of inst.
            DigitalChannelsListBoxL1[inst].ScrollIntoView(dchn);
        }


        /// <summary>Init from Measure.</summary>
        public void InitFromMeasure(Measure msr)
        {
            // The measure is kept for SamplingRate even when it is null.
            UsedMeasure = msr;
    
            if (UsedMeasure == null)
            {
                // With no measure, all five cursor readouts of every channel are cleared. The mask
                // is advanced but never read here.
                for (int i = 0, mask = 1; i < DigitalChannelList.Count; i++, mask <<= 1)
                {
                    DigitalChannelList[i].ChangeCursorValue(CursorType.X, 0);
                    DigitalChannelList[i].ChangeCursorValue(CursorType.Y, 0);
                    DigitalChannelList[i].ChangeCursorValue(CursorType.Z, 0);
                    DigitalChannelList[i].ChangeCursorValue(CursorType.T, 0);
                    DigitalChannelList[i].ChangeCursorValue(CursorType.S, 0);
                }

                return;
            }

            // The buffer is fetched only when the measure carries digital or pattern-generator
            // channels.
            if (UsedMeasure.DigitalChannelsCount + UsedMeasure.PGChannelsCount > 0)
            {
                DigitalBuffer = UsedMeasure.GetDigitalDataBuffer(0);
            }

            // Raised after the buffer is set, so bindings re-read SamplingRate from the new
            // measure. The null-measure path returns before this point.
            RaisePropertyChanged("SamplingRate");
        }


        /// <summary>Return digital channel view model for the given digital channel.</summary>
        public DigitalChannelViewModel GetDigitalChannelViewModel(int ix)
        {
            // Out-of-range indices return null instead of throwing, so callers can probe past the
            // end.
            if (ix < 0 || ix >= DigitalChannelList.Count)
                return null;

            return DigitalChannelList[ix];
        }
        public DigitalChannelViewModel GetVisibleActiveDigitalChannelViewModel(int ix)
        {
            // Offsets from the first visible row: FirstVItem at index 5 and ix 2 give index 7. If
            // FirstVItem is not in the list, IndexOf returns -1, so ix 0 yields null and ix 1 the
            // first item.
            int first = ActiveDigitalChannelList.IndexOf(FirstVItem);
            return GetActiveDigitalChannelViewModel(first + ix);
        }
        public DigitalChannelViewModel GetActiveDigitalChannelViewModel(int ix)
        {
            if (ix < 0 || ix >= ActiveDigitalChannelList.Count)
                return null;

            return ActiveDigitalChannelList[ix];
        }
        public DigitalChannelViewModel GetInActiveDigitalChannelViewModel(int ix)
        {
            if (ix < 0 || ix >= InActiveDigitalChannelList.Count)
                return null;

            return InActiveDigitalChannelList[ix];
        }


        /// <summary>Start view model.</summary>
        public override void Start()
        {
            // Both heights are republished on start, so subscribers receive the current values
            // even though nothing changed.
            base.Start();

            Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().
                Publish(new Tuple<int, double>(0, ItemHeight));

            Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().
                Publish(new Tuple<int, double>(1, ItemHeight1));
        }

        #endregion


        #region Internal

        internal String OptionNameVersion(String on)
        {
            // Passing the channel count keeps the sequence options of different channel layouts
            // under different names. Switching layouts in NewChannelsCount therefore reads the
            // sequences of the new layout.
            return OptionBag.OptionNameNumbered(on, DigitalChannelList.Count);
        }

        #endregion


        #region Private methods

        private void ForceListChanged()
        {
            // The active list setter ignores an identical reference. Clearing it and restoring it
            // raises two notifications and makes bindings rebuild from the same collection.
            ObservableCollection<DigitalChannelViewModel> copylist = ActiveDigitalChannelList;

            ActiveDigitalChannelList = null;
            ActiveDigitalChannelList = copylist;

            RecalculateAllItemHeights();
            Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
        }


        private void SyncLists(int[] act, int[] inact)
        {
            // Fresh collections are filled and assigned at the end, so bound views see one
            // replacement instead of many item changes.
            ObservableCollection<DigitalChannelViewModel> actlist = new ObservableCollection<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> inactlist = new ObservableCollection<DigitalChannelViewModel>();

            // act and inact are PinID arrays from the option bag. With 16 channels, act {3, 16, 0}
            // lists channel 3, then the interpreter on pin 16, then channel 0. InterpreterList
            // must already hold pin 16.
            for (int i = 0; i < act.Length; i++)
            {
                DigitalChannelViewModel dcl = null;

                if (act[i] >= FirstInterpreterSlot)   // I need to find in the interpreters
                {
                    for (int j = 0; j < InterpreterList.Count; j++)
                    {
                        if (act[i] == InterpreterList[j].PinID)
                        {
                            dcl = InterpreterList[j];
                            break;
                        }
                    }
                }
                else
                    dcl = DigitalChannelList[act[i]];

                // Each item's activity flag is brought in line with the list it is placed in, and
                // is written only when it differs.
                if (!dcl.IsDigitalChannelActive)
                    dcl.IsDigitalChannelActive = true;

                actlist.Add(dcl);
            }

            // The inactive sequence holds only hardware channels; inactive interpreters live in
            // InActiveInterpreterList.
            for (int i = 0; i < inact.Length; i++)
            {
                DigitalChannelViewModel dcl = DigitalChannelList[inact[i]];

                if (dcl.IsDigitalChannelActive)
                    dcl.IsDigitalChannelActive = false;

                inactlist.Add(dcl);
            }

            ActiveDigitalChannelList = actlist;
            InActiveDigitalChannelList = inactlist;
            // The first active item becomes the first visible one. An empty active list leaves
            // FirstVItem as it was.
            if (ActiveDigitalChannelList.Count > 0)
                FirstVItem = ActiveDigitalChannelList[0];
        }


        private void DigitalChannelChangeActivity(DigitalChannelViewModel dc)
        {
            // Toggles dc between its active and inactive lists. The current flag picks source and
            // destination, so dc must already be in the list that flag implies, or nothing
            // happens.
            ObservableCollection<DigitalChannelViewModel> src = (dc.IsDigitalChannelActive) ? ActiveDigitalChannelList : InActiveDigitalChannelList;
            ObservableCollection<DigitalChannelViewModel> dst = (dc.IsDigitalChannelActive) ? InActiveDigitalChannelList : ActiveDigitalChannelList;

            if (dc.Interpreter != null) // interpreters go in the interpreter lists
            {
                // Active interpreters still share ActiveDigitalChannelList with the channels; only
                // the inactive side differs.
                src = (dc.IsDigitalChannelActive) ? ActiveDigitalChannelList : InActiveInterpreterList;
                dst = (dc.IsDigitalChannelActive) ? InActiveInterpreterList : ActiveDigitalChannelList;
            }

            int index = src.IndexOf(dc);
            if (index >= 0)
            {
                src.RemoveAt(index);
                // The flag flips only after source and destination were chosen from its old value.
                dc.IsDigitalChannelActive = !dc.IsDigitalChannelActive;

                // dc goes before the first item with a higher PinID. For destination pins {0, 3,
                // 5} and dc pin 4, it is inserted at index 2.
                for (int i = 0; i < dst.Count; i++)
                {
                    if (dst[i].PinID > dc.PinID)
                    {
                        dst.Insert(i, dc);
                        RecalculateAllItemHeights();
                        Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);

                        return;
                    }
                }

                // When no item has a higher pin, hardware channels go to the end but interpreters
                // go to the front. With 16 channels, an interpreter on pin 16 being activated
                // finds no higher pin and appears at the top.
                if (dc.Interpreter != null)
                    dst.Insert(0, dc);
                else
                    dst.Add(dc);
                // Row heights and visual subscribers are refreshed on both insertion paths.
                RecalculateAllItemHeights();
                Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
            }
        }


        private void MoveChannel(int fromix, int toix)
        {
            // ObservableCollection.Move raises one move notification instead of a remove and an
            // add.
            ActiveDigitalChannelList.Move(fromix, toix);
            Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
        }


        public void OnRecalculateItemHeights(int inst, object sender, SizeChangedEventArgs e)
        {
            // Resize handler forwarded by the view. It does nothing until the instance has a
            // first-level list box with items.
            if (DigitalChannelsListBoxL1[inst] == null)
                return;

            int rcount = DigitalChannelsListBoxL1[inst].Items.Count;

            if (rcount <= 0)
                return;

            // The new size is stored for both levels, but only the first-level size enters
            // RecalculateItemHeights.
            ListBoxSizeL1[inst] = ListBoxSizeL2[inst] = e.NewSize;
            RecalculateItemHeights(inst);
        }


        private void RecalculateAllItemHeights()
        {
            // Runs over all three instances; RecalculateItemHeights returns at once for instance
            // 2.
            for (int i = 0; i < ClientIDCount; i++)
                RecalculateItemHeights(i);
        }

        private void RecalculateItemHeights(int inst)
        {
            // Only instances 0 and 1 have a height property, so higher instances are skipped.
            if (inst > 1)
                return;

            if (DigitalChannelsListBoxL1[inst] == null)
                return;

            int rcount = DigitalChannelsListBoxL1[inst].Items.Count;

            if (rcount <= 0)
                return;

            // Example: a height of 400 with no margins, borders of 1 each and the safety margin of
            // 2 leaves 396.
            double availableheight = ListBoxSizeL1[inst].Height -
                                        DigitalChannelsListBoxL1[inst].Margin.Top -
                                        DigitalChannelsListBoxL1[inst].Margin.Bottom -
                                        DigitalChannelsListBoxL1[inst].BorderThickness.Top -
                                        DigitalChannelsListBoxL1[inst].BorderThickness.Bottom -
                                        ListBoxSafetyMargin;

            // If rows at minimum height would overflow, every row gets the best height; otherwise
            // the space is shared evenly. 16 rows need 400 > 396, giving 25; 8 rows need 200,
            // giving 396 / 8 = 49.5.
            double neededheight = (rcount * ListItemMinHeight > availableheight) ?
                                        ListItemBestHeight : Math.Round(availableheight / (double)rcount, 2);

            // Heights go through the properties, which publish them to subscribers with the
            // instance number.
            if (inst == 0)
                ItemHeight = neededheight;
            if (inst == 1)
                ItemHeight1 = neededheight;
        }


        /// <summary>Drag Drop behaviour handling - moved mouse.</summary>
        public void PreviewMouseMove(int inst, object sender, MouseEventArgs e)
        {
            // Only moves over a text block matter. The drag starts when the left button is pressed
            // over the text showing the item's PinIDString, so that label acts as the drag handle.
            TextBlock tb = e.OriginalSource as TextBlock;
            if (tb == null)
                return;

            ListBox listbox = (ListBox)sender;

            DigitalChannelViewModel lv = Helpers.GetObjectDataFromPoint(listbox, e.GetPosition(listbox)) as DigitalChannelViewModel;
            if (lv != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed && tb.Text == lv.PinIDString)
                {
                    // Dropping is switched off on both list boxes of the instance and back on for
                    // the source only, so an item can be dropped only into the list it came from.
                    DigitalChannelsListBoxL1[inst].AllowDrop = false;
                    if (DigitalChannelsListBoxL2[inst] != null)
                        DigitalChannelsListBoxL2[inst].AllowDrop = false;

                    CurrentListBox = listbox;
                    CurrentListBox.AllowDrop = true;
                    // DoDragDrop runs until the drag ends; Drop then clears CurrentListBox.
                    DragDrop.DoDragDrop(listbox, lv, DragDropEffects.Move);
                }
            }
        }


        /// <summary>Drag Drop behaviour handling - drag over.</summary>
        public void DragOver(int inst, object sender, DragEventArgs e)
        {
        }


        /// <summary>Drag Drop behaviour handling - drop.</summary>
        public void Drop(int inst, object sender, DragEventArgs e)
        {
            ListBox listbox = (ListBox)sender;

            // lv is the item under the drop point and data is the dragged item.
            DigitalChannelViewModel lv = Helpers.GetObjectDataFromPoint(listbox, e.GetPosition(listbox)) as DigitalChannelViewModel;
            DigitalChannelViewModel data = e.Data.GetData(typeof(DigitalChannelViewModel)) as DigitalChannelViewModel;

            // A drop is handled only while a drag started by PreviewMouseMove is under way;
            // otherwise nothing changes.
            if (CurrentListBox != null)
            {
                if (data != null && ! Object.Equals(data, lv))
                {
                    // Removing first shifts indices. In A B C D with A dropped on C, removal gives
                    // B C D, C is found at 1, and A lands before it as B A C D. Dropping on empty
                    // space appends.
                    ActiveDigitalChannelList.Remove(data);

                    int customindex = (lv != null) ? ActiveDigitalChannelList.IndexOf(lv) : -1;
                    if (customindex >= 0)
                        ActiveDigitalChannelList.Insert(customindex, data);
                    else
                        ActiveDigitalChannelList.Add(data);

                    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
                }

                // Dropping the item onto itself skips the move but still ends the drag state.
                CurrentListBox.AllowDrop = false;
                CurrentListBox = null;
            }
        }


        /// <summary>Event publishing handling - cursor position moved.</summary>
        private void OnCursorPositionMoved(object ob)
        {
            // The payload is (isFFT, cursor type, sample position, cursor group); any other
            // payload type is ignored.
            Tuple<bool, CursorType, int, CursorGroup> tup = ob
                as Tuple<bool, CursorType, int, CursorGroup>;

            if (tup != null)
            {
                CursorGroup group = tup.Item4;
                bool isFFT = tup.Item1;

                // A null group addresses every list; otherwise only the list whose UsedCursorGroup
                // equals it reacts. FFT cursors are ignored.
                if (group == null || Object.Equals(group, UsedCursorGroup))
                {
                    if (! isFFT)
                    {
                        CursorType ct = tup.Item2;
                        int pos = tup.Item3, digval = 0;

                        // A position outside the buffer, or a missing buffer, gives 0 for every
                        // channel.
                        if (DigitalBuffer != null && pos >= 0 && pos < DigitalBuffer.Length)
                            digval = DigitalBuffer[pos];

                        // Each channel receives its masked bit, not 0 or 1. For sample 10 (binary
                        // 1010), channel 1 gets 2, channel 3 gets 8, and channels 0 and 2 get 0.
                        for (int i = 0, mask = 1; i < DigitalChannelList.Count; i++, mask <<= 1)
                            DigitalChannelList[i].ChangeCursorValue(ct, digval & mask);
                    }
                }
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandLevel1CanExecute(object ob)
        {
            // While the coordinator is inactive this reports true and Execute does nothing, so an
            // inactive instance does not hold the shared command disabled. When active, the
            // command is offered only when not already on level 0.
            if (! Coordinator.IsActive)
                return true;

            return (CurrentLevel != 0);
        }
        private void CommandLevel1Execute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            CurrentLevel = 0;

            // Both level commands are re-evaluated, since switching level enables one and disables
            // the other.
            commandlevel1.RaiseCanExecuteChanged();
            commandlevel2.RaiseCanExecuteChanged();
        }


        /// <summary>Command handling.</summary>
        private bool CommandLevel2CanExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return true;

            return (CurrentLevel != 1);
        }
        private void CommandLevel2Execute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            CurrentLevel = 1;

            commandlevel1.RaiseCanExecuteChanged();
            commandlevel2.RaiseCanExecuteChanged();
        }


        /// <summary>Command handling.</summary>
        private bool CommandDigitalChannelEdgeChangeCanExecute(object ob)
        {
            // Same inactive-coordinator pattern as the level commands. When active, only an active
            // channel qualifies.
            if (!Coordinator.IsActive)
                return true;

            DigitalChannelViewModel digitalchanneledge = ob as DigitalChannelViewModel;

            return (digitalchanneledge != null && digitalchanneledge.IsDigitalChannelActive);
        }
        private void CommandDigitalChannelEdgeChangeExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return;


            DigitalChannelViewModel digitalchanneledge = ob as DigitalChannelViewModel;
            if (digitalchanneledge != null && digitalchanneledge.IsDigitalChannelActive)
            {
                // Only one hardware channel carries an edge at a time: the chosen one advances
                // with NextEdge and every other channel is reset. Interpreters are not touched.
                foreach (DigitalChannelViewModel dcl in DigitalChannelList)
                {
                    if (Object.Equals(dcl, digitalchanneledge))
                        dcl.NextEdge();
                    else
                        dcl.ResetEdge();
                }

                commanddigitalchanneledgechange.RaiseCanExecuteChanged();
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandDigitalChannelPatternChangeCanExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return true;

            DigitalChannelViewModel digitalchannelpattern = ob as DigitalChannelViewModel;

            return (digitalchannelpattern != null && digitalchannelpattern.IsDigitalChannelActive);
        }
        private void CommandDigitalChannelPatternChangeExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return;


            DigitalChannelViewModel digitalchannelpattern = ob as DigitalChannelViewModel;
            if (digitalchannelpattern != null && digitalchannelpattern.IsDigitalChannelActive)
            {
                // Only the chosen channel changes; unlike the edge command, other channels keep
                // their patterns.
                digitalchannelpattern.NextPattern();

                commanddigitalchannelpatternchange.RaiseCanExecuteChanged();
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandDigitalChannelColorChangeCanExecute(object ob)
        {
            // Unlike the other commands, there is no coordinator check, so the item is tested on
            // any instance.
            DigitalChannelViewModel digitalchannelcolor = ob as DigitalChannelViewModel;

            return (digitalchannelcolor != null && digitalchannelcolor.IsDigitalChannelActive);
        }
        private void CommandDigitalChannelColorChangeExecute(object ob)
        {
            // Runs whether or not the coordinator is active.
            DigitalChannelViewModel digitalchannelcolor = ob as DigitalChannelViewModel;
            if (digitalchannelcolor != null && digitalchannelcolor.IsDigitalChannelActive)
            {
                digitalchannelcolor.ChangeColor();

                commanddigitalchannelcolorchange.RaiseCanExecuteChanged();
            }
        }
        
        
        /// <summary>Command handling.</summary>
        private bool CommandAddDigitalChannelCanExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return true;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;

            // Only an item that is currently inactive can be added.
            return (dcvm != null && ! dcvm.IsDigitalChannelActive);
        }
        private void CommandAddDigitalChannelExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm != null && ! dcvm.IsDigitalChannelActive)
            {
                // Moves the item into the active list at its pin position.
                DigitalChannelChangeActivity(dcvm);
                commandadddigitalchannel.RaiseCanExecuteChanged();
                commandremoveinterpreter.RaiseCanExecuteChanged();

                // The inactive list has just become empty, so InActivePresent has changed and is
                // raised on this transition.
                if (InActiveDigitalChannelList.Count <= 0)
                    RaisePropertyChanged("InActivePresent");
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandRemoveDigitalChannelCanExecute(DigitalChannelViewModel tob)
        {
            if (! Coordinator.IsActive)
                return true;

            // At least one other item must stay active, so this command can never empty the active
            // list.
            return (tob != null && tob.IsDigitalChannelActive && ActiveDigitalChannelList.Count > 1);
        }
        private void CommandRemoveDigitalChannelExecute(DigitalChannelViewModel tob)
        {
            if (! Coordinator.IsActive)
                return;


            if (tob != null && tob.IsDigitalChannelActive && ActiveDigitalChannelList.Count > 1)
            {
                // Interpreters removed here go to InActiveInterpreterList and stay defined;
                // DeleteInterpreter removes them for good.
                DigitalChannelChangeActivity(tob);
                commandadddigitalchannel.RaiseCanExecuteChanged();
                commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
                commandremoveinterpreter.RaiseCanExecuteChanged();

                // A count of 1 means the list has just gone from empty to non-empty, the only time
                // the derived flag changes.
                if (InActiveDigitalChannelList.Count == 1)
                    RaisePropertyChanged("InActivePresent");
                if (InActiveInterpreterList.Count == 1)
                    RaisePropertyChanged("InActiveInterpreterPresent");
            }
        }
        
        
        /// <summary>Command handling.</summary>
        private bool CommandRemoveInterpreterCanExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return true;

            // Disabled whenever the coordinator reports that it cannot shut down.
            if (!Coordinator.CanShutDown(null))
                return false;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;

            // Only an active interpreter qualifies, and at least one other active item must
            // remain.
            return (dcvm != null && dcvm.Interpreter != null &&
                    dcvm.IsDigitalChannelActive && ActiveDigitalChannelList.Count > 1);
        }
        private void CommandRemoveInterpreterExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm != null && dcvm.Interpreter != null && dcvm.IsDigitalChannelActive && ActiveDigitalChannelList.Count > 1)
            {
                // The user is asked to confirm, with the interpreter's name shown. Any answer but
                // Yes leaves everything unchanged.
                string strmsg = String.Format(Strings.MsgBoxQuestionInterpreterDelete, dcvm.Interpreter.Name);
                if (MessageBox.Show(strmsg, Strings.MsgBoxTitleQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question) !=
                    MessageBoxResult.Yes)
                    return;

                DeleteInterpreter(dcvm);

                commandadddigitalchannel.RaiseCanExecuteChanged();
                commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
                commandremoveinterpreter.RaiseCanExecuteChanged();

                if (InActiveDigitalChannelList.Count == 1)
                    RaisePropertyChanged("InActivePresent");
                if (InActiveInterpreterList.Count == 1)
                    RaisePropertyChanged("InActiveInterpreterPresent");
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandMoveUpDigitalChannelCanExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return true;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;

            // IndexOf > 0 excludes the top item and items not in the active list.
            return (dcvm != null && dcvm.IsDigitalChannelActive && ActiveDigitalChannelList.IndexOf(dcvm) > 0);
        }
        private void CommandMoveUpDigitalChannelExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm != null && dcvm.IsDigitalChannelActive && ActiveDigitalChannelList.IndexOf(dcvm) > 0)
            {
                // Example: the item at index 3 moves to 2, and the item formerly at 2 takes index
                // 3.
                MoveChannel(ActiveDigitalChannelList.IndexOf(dcvm), ActiveDigitalChannelList.IndexOf(dcvm) - 1);

                // Both move commands are re-evaluated, because the item may have reached the top
                // or left the bottom.
                commandmoveupdigitalchannel.RaiseCanExecuteChanged();
                commandmovedowndigitalchannel.RaiseCanExecuteChanged();

                // The new order is stored at once as the active sequence.
                WriteSequences();
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandMoveDownDigitalChannelCanExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return true;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;

            // The item must be in the active list and must not be the last one.
            return (dcvm != null && dcvm.IsDigitalChannelActive &&
                    ActiveDigitalChannelList.IndexOf(dcvm) >= 0 &&
                    ActiveDigitalChannelList.IndexOf(dcvm) < ActiveDigitalChannelList.Count - 1);
        }
        private void CommandMoveDownDigitalChannelExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm != null && dcvm.IsDigitalChannelActive &&
                ActiveDigitalChannelList.IndexOf(dcvm) >= 0 &&
                ActiveDigitalChannelList.IndexOf(dcvm) < ActiveDigitalChannelList.Count - 1)
            {
                MoveChannel(ActiveDigitalChannelList.IndexOf(dcvm), ActiveDigitalChannelList.IndexOf(dcvm) + 1);

                commandmovedowndigitalchannel.RaiseCanExecuteChanged();
                commandmoveupdigitalchannel.RaiseCanExecuteChanged();

                WriteSequences();
            }
        }


        /// <summary>Command handling.</summary>
        private bool CommandResetToDefaultsDigitalChannelsCanExecute()
        {
            // Always available, even on an inactive coordinator, while Execute still returns early
            // there.
            return true;
        }
        private void CommandResetToDefaultsDigitalChannelsExecute()
        {
            if (! Coordinator.IsActive)
                return;


            // The current state is written first, so any key that SetDefaults leaves alone keeps
            // its present value when ReadOptions reloads the bag.
            WriteOptions(Coordinator.HardwareOptions);
            SetDefaults(Coordinator.HardwareOptions);
            // ReadOptions rebuilds the lists from the defaulted sequences: every hardware channel
            // active, in pin order.
            ReadOptions(Coordinator.HardwareOptions);
            RecalculateAllItemHeights();

            ObservableCollection<DigitalChannelViewModel> inactiveinterpreterlist = new ObservableCollection<DigitalChannelViewModel>();
            // Interpreters survive the reset but all end up inactive.
            foreach (DigitalChannelViewModel dcl in InterpreterList)
            {
                dcl.IsDigitalChannelActive = false;
                inactiveinterpreterlist.Add(dcl);
            }
            InActiveInterpreterList = inactiveinterpreterlist;

            commandresettodefaultsdigitalchannels.RaiseCanExecuteChanged();
            commandremoveinterpreter.RaiseCanExecuteChanged();
            commandadddigitalchannel.RaiseCanExecuteChanged();
            commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
        }


        /// <summary>Command handling.</summary>
        private bool CommandNewDigitalChannelInterpreterCanExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return true;

            if (!Coordinator.CanShutDown(null))
                return false; // leave now

            String ct = ob as String;

            // The command parameter is the interpreter type as a numeric string; int.Parse throws
            // on null or non-numeric text.
            InterpreterType interpretertype = (InterpreterType)int.Parse(ct);

            // Only the seven listed types can be created; any other number disables the command.
            if (interpretertype == InterpreterType.itSpi)
                return true;
            if (interpretertype == InterpreterType.itI2c)
                return true;
            if (interpretertype == InterpreterType.itRs232)
                return true;
            if (interpretertype == InterpreterType.itBus)
                return true;
            if (interpretertype == InterpreterType.itOneWire)
                return true;
            if (interpretertype == InterpreterType.itPulseCounter)
                return true;
            if (interpretertype == InterpreterType.itStateAnalyzer)
                return true;

            return false;
        }
        private void CommandNewDigitalChannelInterpreterExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return;


            String ct = ob as String;

            InterpreterType interpretertype = (InterpreterType)int.Parse(ct);

            // Index -1 tells EditInterpreter to allocate a slot and create a new interpreter item.
            EditInterpreter(HelpersWPF.GetInterpreter(interpretertype, DigitalChannelList.Count), -1);

            commandresettodefaultsdigitalchannels.RaiseCanExecuteChanged();
            commandremoveinterpreter.RaiseCanExecuteChanged();
            commandadddigitalchannel.RaiseCanExecuteChanged();
            commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
            // The present flags are raised only when a count of 1 shows a list has just become
            // non-empty.
            if (InterpreterList.Count == 1)
                RaisePropertyChanged("InterpreterPresent");
            if (InActiveInterpreterList.Count == 1)
                RaisePropertyChanged("InActiveInterpreterPresent");
        }


        /// <summary>Command handling.</summary>
        private bool CommandEditDigitalChannelInterpreterCanExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return true;

            if (!Coordinator.CanShutDown(null))
                return false;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm == null || dcvm.Interpreter == null)
                return false;

            // Editing requires the item to be one of the known interpreters; its index is passed
            // on to EditInterpreter.
            int index = InterpreterList.IndexOf(dcvm);
            if (index >= 0)
                return true;

            return false;
        }
        private void CommandEditDigitalChannelInterpreterExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm == null || dcvm.Interpreter == null)
                return;

            int index = InterpreterList.IndexOf(dcvm);
            if (index < 0)
                return;

            EditInterpreter(dcvm.Interpreter, index);

            commandresettodefaultsdigitalchannels.RaiseCanExecuteChanged();
            commandremoveinterpreter.RaiseCanExecuteChanged();
            commandadddigitalchannel.RaiseCanExecuteChanged();
            commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
            // Subscribers learn of the edited interpreter through InterpreterActivated.
            Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Publish(dcvm.Interpreter);
        }


        /// <summary>Command handling.</summary>
        private bool CommandAddDigitalChannelInterpreterCanExecute(object ob)
        {
            if (!Coordinator.IsActive)
                return true;

            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm == null || dcvm.Interpreter == null || dcvm.IsDigitalChannelActive)
                return false;

            // Only interpreters waiting in InActiveInterpreterList can be activated.
            int index = InActiveInterpreterList.IndexOf(dcvm);
            if (index >= 0)
                return true;

            return false;
        }
        private void CommandAddDigitalChannelInterpreterExecute(object ob)
        {
            if (! Coordinator.IsActive)
                return;


            DigitalChannelViewModel dcvm = ob as DigitalChannelViewModel;
            if (dcvm == null || dcvm.Interpreter == null || dcvm.IsDigitalChannelActive)
                return;

            int index = InActiveInterpreterList.IndexOf(dcvm);
            if (index < 0)
                return;

            // Moves the interpreter into the active list. With no active item of higher pin, it
            // goes to the top.
            DigitalChannelChangeActivity(dcvm);
            commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
            commandremoveinterpreter.RaiseCanExecuteChanged();
            // Raised when the last inactive interpreter has just been taken out.
            if (InActiveInterpreterList.Count <= 0)
                RaisePropertyChanged("InActiveInterpreterPresent");
            Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Publish(dcvm.Interpreter);
        }


        /// <summary>Deal with option dependencies.</summary>
        private void SetupDependencies(String propname)
        {
            // An empty name, passed by SetDefaults and ReadOptions, recomputes the mode
            // unconditionally.
            if (propname == "" || propname == "LogicOptionsEnabled" || propname == "ScopeOptionsEnabled")
            {
                // WorkMode is 0 when logic and scope options are both on, 1 for logic only, and 2
                // otherwise, which covers scope only and neither.
                if (LogicOptionsEnabled && ScopeOptionsEnabled)
                    LevelConditionList.WorkMode = 0;
                else if (LogicOptionsEnabled)
                    LevelConditionList.WorkMode = 1;
                else
                    LevelConditionList.WorkMode = 2;

                // Each level's selected index goes through CheckSelected for the new mode. Its
                // setter stores the option only if the value actually changes.
                LevelConditionSelectedIndexL1 = LevelConditionList.CheckSelected(LevelConditionSelectedIndexL1);
                LevelConditionSelectedIndexL2 = LevelConditionList.CheckSelected(LevelConditionSelectedIndexL2);
            }
        }


        /// <summary>View interpreter helper.</summary>
        private void EditInterpreter(IInterpreter interpreter, int itemnumber)
        {
            // An itemnumber below 0 means a new interpreter; otherwise it is the index in
            // InterpreterList of the interpreter being edited.
            if (interpreter == null)
                return;


            DigitalChannelViewModel dcvm = null;
            int slot = 0;
            
            if (itemnumber < 0)   // new interpreter
            {
                // With no free slot, an error is shown and nothing is created.
                slot = GetFreeInterpreterSlotNumber();
                if (slot < 0)
                {
                    String strmsg = Strings.MsgBoxErrorInterpreterCount;
                    MessageBox.Show(strmsg, Strings.MsgBoxTitleError, MessageBoxButton.OK);
                    return;
                }

                // CurrentCoordinator is set only around the constructor call and cleared
                // afterwards.
                ViewModelBase.CurrentCoordinator = Coordinator;
                dcvm = new DigitalChannelViewModel(slot + 1, slot, this, false);
                ViewModelBase.CurrentCoordinator = null;
                // The new item gets default options, reads them back and starts inactive. Its slot
                // is reserved before configuration runs.
                dcvm.SetDefaults(Coordinator.HardwareOptions);
                dcvm.ReadOptions(Coordinator.HardwareOptions);
                dcvm.IsDigitalChannelActive = false;

                // The slot doubles as the item's pin number: sequences store PinID, and
                // ReadOptions marks slots at those numbers.
                InterpreterSlots[slot] = true;
                
                // The interpreter's own options are defaulted and read for this slot, so they are
                // kept per slot.
                interpreter.SetDefaults(Coordinator.HardwareOptions, slot);
                interpreter.ReadOptions(Coordinator.HardwareOptions, slot);
            }


            // RunConfiguration receives all lists and the new item, which is null when editing. A
            // return of 1 is handled as OK and 0 as cancel.
            int retval = interpreter.RunConfiguration(Coordinator, itemnumber, DigitalChannelList, InterpreterList, InActiveInterpreterList, dcvm);
            if (retval == 1) // OK
            {
                // After OK on a new interpreter, it is activated through the add command. That
                // command acts only if RunConfiguration attached the interpreter to the item and
                // placed it in InActiveInterpreterList.
                if (itemnumber >= 0)
                    dcvm = InterpreterList[itemnumber];
                else
                    CommandAddDigitalChannelInterpreterExecute(dcvm);
            }
            if (retval == 0 && itemnumber < 0)   // CANCEL, a new interpreter, I need to free the slot
                InterpreterSlots[slot] = false;
        }


        /// <summary>Fully delete an interpreter.</summary>
        private void DeleteInterpreter(DigitalChannelViewModel dchvm)
        {
            // Items without an interpreter are hardware channels and are never deleted.
            if (dchvm.Interpreter == null)
                return;


            // An active interpreter is first moved to InActiveInterpreterList, but only if another
            // active item remains.
            if (dchvm.IsDigitalChannelActive && ActiveDigitalChannelList.Count > 1)
            {
                DigitalChannelChangeActivity(dchvm);
                if (InActiveInterpreterList.Count == 1)
                    RaisePropertyChanged("InActiveInterpreterPresent");

                commandresettodefaultsdigitalchannels.RaiseCanExecuteChanged();
                commandremoveinterpreter.RaiseCanExecuteChanged();
                commandadddigitalchannel.RaiseCanExecuteChanged();
                commandadddigitalchannelinterpreter.RaiseCanExecuteChanged();
            }

            // The item is then dropped from both interpreter lists; Remove does nothing on a list
            // that does not hold it.
            InterpreterList.Remove(dchvm);
            InActiveInterpreterList.Remove(dchvm);

            if (InterpreterList.Count <= 0)
                RaisePropertyChanged("InterpreterPresent");
            if (InActiveInterpreterList.Count <= 0)
                RaisePropertyChanged("InActiveInterpreterPresent");

            // PinID equals the slot number, so this frees the slot for reuse.
            InterpreterSlots[dchvm.PinID] = false;
        }


        /// <summary>Get a free interpreter slot.</summary>
        private int GetFreeInterpreterSlotNumber()
        {
            // The search starts at FirstInterpreterSlot, so the lowest free pin above the hardware
            // channels is chosen. With 16 channels and slots 16 and 17 taken, 18 is returned; -1
            // means every slot up to 99 is taken.
            for (int i = FirstInterpreterSlot; i < 100; i++)
            {
                if (! InterpreterSlots[i])
                    return i;
            }

            return -1;
        }

        #endregion


        #region Options

        /// <summary>Change the number of channels immediately.</summary>
        public void NewChannelsCount(int channels, bool ishalfdigitalchannels, int pgchannels)
        {
            // An unchanged layout is ignored, so this call cannot be used to reload the options.
            if (DigitalChannelList.Count == channels && PGChannelsCount == pgchannels)
                return;

            // Options are written while the old list is still in place, so the sequences are saved
            // under names built from the old channel count.
            WriteOptions(Coordinator.HardwareOptions);
            // FirstInterpreterSlot follows the new count, which moves where interpreter pins
            // begin.
            FirstInterpreterSlot = channels;
            PGChannelsCount = pgchannels;

            List<DigitalChannelViewModel> digitalchannellist = new List<DigitalChannelViewModel>(initiallistlength);

            if (Coordinator != null)
            {
                ViewModelBase.CurrentCoordinator = Coordinator;
                for (int i = 0; i < channels; i++)
                {
                    if (i >= channels - pgchannels)
                        digitalchannellist.Add(new DigitalChannelViewModel(i + 1, i, this, true));
                    else

                        digitalchannellist.Add(new DigitalChannelViewModel(i + 1, i, this, false));
                }
                ViewModelBase.CurrentCoordinator = null;
            }

            DigitalChannelList = digitalchannellist;
            // Interpreters and slots are cleared here; ReadOptions rebuilds them from options
            // stored under the new channel count.
            InterpreterList = new ObservableCollection<DigitalChannelViewModel>();
            InActiveInterpreterList = new ObservableCollection<DigitalChannelViewModel>();

            InterpreterSlots = new bool[100];
            for (int i = 0; i < 100; i++)
                InterpreterSlots[i] = false;

            ItemHeight = ListItemBestHeight;
            CurrentListBox = null;

            // The first switch into the reduced layout loads defaults once. The flag then becomes
            // 1 and is persisted, so later switches keep the stored settings.
            if (ishalfdigitalchannels && Initialized8ChannelsMode == 0)
            {
                SetDefaults(Coordinator.HardwareOptions);
                Initialized8ChannelsMode = 1;
            }

            ReadOptions(Coordinator.HardwareOptions);
            // Heights are recomputed for the new rows before visual subscribers are told of the
            // change.
            RecalculateAllItemHeights();

            Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
        }


        /// <summary>Set default options to option bag.</summary>
        public override void SetDefaults(OptionBag bag)
        {
            // Defaults select level 0.
            bag.SetOption("CurrentLevel", 0);

            foreach (DigitalChannelViewModel dcv in DigitalChannelList)
                dcv.SetDefaults(bag);

            // The default order is every channel active in pin order: with 8 channels act is {0,
            // ..., 7}, and the inactive sequence is empty.
            int[] act = new int[DigitalChannelList.Count]; for (int i = 0; i < act.Length; i++) act[i] = i;
            bag.SetOption(OptionNameVersion("ActiveChannelSeq"), act);
            int[] inact = new int[0];
            bag.SetOption(OptionNameVersion("InActiveChannelSeq"), inact);

            // Existing interpreters are kept but all marked inactive. Their sequences and options
            // are written so ReadOptions restores them as inactive.
            ObservableCollection<DigitalChannelViewModel> inactiveinterpreterlist = new ObservableCollection<DigitalChannelViewModel>();
            foreach (DigitalChannelViewModel dcl in InterpreterList)
            {
                dcl.IsDigitalChannelActive = false;
                inactiveinterpreterlist.Add(dcl);
            }
            InActiveInterpreterList = inactiveinterpreterlist;
            WriteInterpreterSequences();

            foreach (DigitalChannelViewModel dcl in InterpreterList)
                dcl.WriteOptions(bag);

            // A channel count below MaxChannels, such as 8 of 16, records the reduced layout as
            // already initialized.
            Initialized8ChannelsMode = (DigitalChannelList.Count < MaxChannels) ? 1 : 0;
            bag.SetOption("Initialized8Channels", Initialized8ChannelsMode);

            base.SetDefaults(bag);

            SetupDependencies("");
        }


        /// <summary>Read options from option bag.</summary>
        public override void ReadOptions(OptionBag bag)
        {
            // Scalar options come first. Setting CurrentLevel here already rebinds the active list
            // and recomputes heights.
            Initialized8ChannelsMode = bag.IntOption("Initialized8Channels");

            CurrentLevel = bag.IntOption("CurrentLevel");

            LevelConditionSelectedIndexL1 = bag.IntOption("LevelCondition", 0);
            LevelConditionSelectedIndexL2 = bag.IntOption("LevelCondition", 1);
            EdgesToSkipL1 = bag.IntOption("LevelEdgesToSkip", 0);
            EdgesToSkipL2 = bag.IntOption("LevelEdgesToSkip", 1);
            PatternWidthL1 = bag.IntOption("LevelPatternWidth", 0);
            PatternWidthL2 = bag.IntOption("LevelPatternWidth", 1);

            // Per-channel options are read before the sequences that decide which channels are
            // active.
            foreach (DigitalChannelViewModel dcv in DigitalChannelList)
                dcv.ReadOptions(bag);

            // All five arrays must be present in the bag. InterpreterSeq and InterpreterType are
            // parallel, holding one pin and one type per interpreter.
            int[] act = (int[])bag.GetOption(OptionNameVersion("ActiveChannelSeq"));
            int[] inact = (int[])bag.GetOption(OptionNameVersion("InActiveChannelSeq"));
            int[] inacti = (int[])bag.GetOption(OptionNameVersion("InActiveInterpreterSeq"));
            int[] intpr = (int[])bag.GetOption(OptionNameVersion("InterpreterSeq"));
            int[] intpt = (int[])bag.GetOption(OptionNameVersion("InterpreterType"));

            ObservableCollection<DigitalChannelViewModel> interpreterlist = new ObservableCollection<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> inactiveinterpreterlist = new ObservableCollection<DigitalChannelViewModel>();
            InterpreterSlots = new bool[100];
            for (int i = 0; i < 100; i++)
                InterpreterSlots[i] = false;
            // Example: InterpreterSeq {16, 17} with InActiveInterpreterSeq {17} puts both into
            // InterpreterList. 16 becomes active, and 17 is also added to InActiveInterpreterList.
            for (int i = 0; i < intpr.Length; i++)
            {
                ViewModelBase.CurrentCoordinator = Coordinator;
                DigitalChannelViewModel dcvm = new DigitalChannelViewModel(intpr[i] + 1, intpr[i], this, false);
                ViewModelBase.CurrentCoordinator = null;
                dcvm.Interpreter = HelpersWPF.GetInterpreter((InterpreterType)intpt[i], DigitalChannelList.Count);
                dcvm.ReadOptions(Coordinator.HardwareOptions);
                // Stored pins reclaim their slots, so new interpreters cannot reuse them.
                InterpreterSlots[intpr[i]] = true;
                bool itinact = false;
                for (int j = 0; j < inacti.Length; j++)
                {
                    if (inacti[j] == intpr[i])
                    {
                        itinact = true;
                        break;
                    }
                }
                dcvm.IsDigitalChannelActive = ! itinact;
                interpreterlist.Add(dcvm);
                if (itinact)
                    inactiveinterpreterlist.Add(dcvm);
            }
            // The interpreter lists are set before SyncLists, which looks up active interpreter
            // pins in InterpreterList.
            InterpreterList = interpreterlist;
            InActiveInterpreterList = inactiveinterpreterlist;

            base.ReadOptions(bag);

            SyncLists(act, inact);

            // The work mode and level-condition indices are checked against the enabled options
            // last.
            SetupDependencies("");
        }


        /// <summary>Write options to option bag.</summary>
        public override void WriteOptions(OptionBag bag)
        {
            // Mirror of ReadOptions: scalar level settings first, then the order sequences, then
            // per-channel and per-interpreter options.
            bag.SetOption("Initialized8Channels", Initialized8ChannelsMode);
            bag.SetOption("CurrentLevel", CurrentLevel);

            bag.SetOption("LevelCondition", 0, LevelConditionSelectedIndexL1);
            bag.SetOption("LevelCondition", 1, LevelConditionSelectedIndexL2);
            bag.SetOption("LevelEdgesToSkip", 0, EdgesToSkipL1);
            bag.SetOption("LevelEdgesToSkip", 1, EdgesToSkipL2);
            bag.SetOption("LevelPatternWidth", 0, PatternWidthL1);
            bag.SetOption("LevelPatternWidth", 1, PatternWidthL2);

            WriteSequences();

            foreach (DigitalChannelViewModel dcv in DigitalChannelList)
                dcv.WriteOptions(bag);

            foreach (DigitalChannelViewModel dcv in InterpreterList)
                dcv.WriteOptions(bag);

            base.WriteOptions(bag);
        }


        private void WriteSequences()
        {
            // Stores the PinIDs in display order: active items showing pins 2, 0 and 16 give {2,
            // 0, 16}, where 16 is an interpreter.
            int[] act = new int[ActiveDigitalChannelList.Count];
            int[] inact = new int[InActiveDigitalChannelList.Count];
            for (int i = 0; i < ActiveDigitalChannelList.Count; i++)
                act[i] = ActiveDigitalChannelList[i].PinID;
            SetOption(OptionNameVersion("ActiveChannelSeq"), act);
            for (int i = 0; i < InActiveDigitalChannelList.Count; i++)
                inact[i] = InActiveDigitalChannelList[i].PinID;
            SetOption(OptionNameVersion("InActiveChannelSeq"), inact);

            WriteInterpreterSequences();
        }


        private void WriteInterpreterSequences()
        {
            // Writes InActiveInterpreterSeq, then InterpreterSeq and InterpreterType as parallel
            // arrays in InterpreterList order.
            int[] inacti = new int[InActiveInterpreterList.Count];
            int[] intpr = new int[InterpreterList.Count];
            int[] intpt = new int[InterpreterList.Count];
            for (int i = 0; i < InActiveInterpreterList.Count; i++)
                inacti[i] = InActiveInterpreterList[i].PinID;
            SetOption(OptionNameVersion("InActiveInterpreterSeq"), inacti);
            for (int i = 0; i < InterpreterList.Count; i++)
            {
                intpr[i] = InterpreterList[i].PinID;
                // Every item in InterpreterList must carry an interpreter, since its type is read
                // here.
                intpt[i] = (int)InterpreterList[i].Interpreter.GetInterpreterType();
            }
            SetOption(OptionNameVersion("InterpreterSeq"), intpr);
            SetOption(OptionNameVersion("InterpreterType"), intpt);
        }

        #endregion
    }
}
