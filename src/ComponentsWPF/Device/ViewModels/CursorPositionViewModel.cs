/*
 * Keeps the cursor readout for one cursor group, built from two single-choice lists: which cursor
 * (X, Y, Z and, outside FFT mode, T) and which unit to show its position in. The constructor
 * builds both lists with the initially checked entries and registers two commands with the global
 * command proxy. It also subscribes to CursorPositionMoved. DeregisterComponents must undo the
 * registration and the subscription. A new cursor or unit selection, InitFromMeasure, or a move
 * event for the same group and FFT mode calls RecalculateCursorPosition. That method writes
 * DifferenceValue from UsedCursorGroup, or a placeholder when no group is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Commands;
using Infrastructure.Events;
using Infrastructure.Calculations;
using System.Collections.ObjectModel;
using Infrastructure.Resources;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Commands;
using CursorType = Infrastructure.CursorType;

namespace ComponentsWPF.Device.ViewModels
{
    public class CursorPositionViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor from the FFT flag; when true the T cursor is left out of the
        /// cursor list.
        /// </summary>
        private readonly bool CursorTDisabled = false;            /*True if applied to FFT*/
        /// <summary>
        /// These commands are registered with shared global commands, so a selection made in any
        /// instance reaches all of them; each instance acts only on items whose Parent is itself.
        /// </summary>
        CoordinatorDelegateCommand<object>  commandselectcursor;
        CoordinatorDelegateCommand<object> commandselectcursorunit;
        /// <summary>
        /// Holds the item that is currently checked, so a new selection can uncheck it without
        /// scanning the list.
        /// </summary>
        private CursorListItemViewModel CheckedCursorItem;
        private CursorUnitListItemViewModel CheckedCursorUnitItem;
        private bool IsFFT;

        /// <summary>
        /// Kept as fields, unlike the samples item, because InitFromMeasure enables the channel
        /// items and falls back to Time or Frequency.
        /// </summary>
        private CursorUnitListItemViewModel TimeItem;
        private CursorUnitListItemViewModel FrequencyItem;
        private CursorUnitListItemViewModel ChannelAItem;
        private CursorUnitListItemViewModel ChannelBItem;
        private Measure UsedMeasure = null;
        /// <summary>
        /// tg goes to the base class, isf is the FFT flag, C is the cursor to check first and cut
        /// is the unit to check first.
        /// </summary>
        public CursorPositionViewModel(int tg, bool isf, CursorType C, CursorUnitType cut)
            : base(tg)
        {
            IsFFT = isf;
            // Example: isf true gives the list X, Y, Z; isf false gives X, Y, Z, T.
            CursorTDisabled = IsFFT;//true for fft and false for scope
            commandselectcursor = new CoordinatorDelegateCommand<object>(Coordinator, CommandSelectCursorExecute, CommandSelectCursorCanExecute);
            commandselectcursorunit = new CoordinatorDelegateCommand<object>(Coordinator, CommandSelectCursorUnitExecute, CommandSelectCursorUnitCanExecute);
            var glob = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            glob.CommandSelectCursor.RegisterCommand(commandselectcursor);
            glob.CommandSelectCursorUnit.RegisterCommand(commandselectcursorunit);

            ObservableCollection<CursorListItemViewModel> cursoritems;
            if (CursorTDisabled)
            {
                cursoritems = new ObservableCollection<CursorListItemViewModel>
                {
                    new CursorListItemViewModel(CursorType.X,"X",Constants.CursorXColor,C==CursorType.X,this),
                    new CursorListItemViewModel(CursorType.Y,"Y",Constants.CursorYColor,C==CursorType.Y,this),
                    new CursorListItemViewModel(CursorType.Z,"Z",Constants.CursorZColor,C==CursorType.Z,this),  
                };
            }
            else
            {
                cursoritems = new ObservableCollection<CursorListItemViewModel>
                {
                    new CursorListItemViewModel(CursorType.X,"X",Constants.CursorXColor,C==CursorType.X,this),
                    new CursorListItemViewModel(CursorType.Y,"Y",Constants.CursorYColor,C==CursorType.Y,this),
                    new CursorListItemViewModel(CursorType.Z,"Z",Constants.CursorZColor,C==CursorType.Z,this),  
                    new CursorListItemViewModel(CursorType.T,"T",Constants.CursorTColor,C==CursorType.T,this),  
                };
            }
            // The checked cursor supplies the header colour and text; every item gets the shared
            // collection as ParentList. If C matches no listed cursor, CheckedCursorItem and the
            // header stay unset.
            foreach (CursorListItemViewModel cl in cursoritems)
            {
                if (cl.IsChecked)
                {
                    SelectedColor = cl.CursorColor;
                    SelectedHeader = cl.Header;
                    CheckedCursorItem = cl;
                }
                cl.ParentList = cursoritems;
            }
            CursorList = cursoritems;
            /*CursorLunits*/
            ChannelAItem = new CursorUnitListItemViewModel(CursorUnitType.VoltageChannelA, Strings.CursorUnitHeaderVoltageChannelA, cut == CursorUnitType.VoltageChannelA, this);
            ChannelBItem = new CursorUnitListItemViewModel(CursorUnitType.VoltageChannelB, Strings.CursorUnitHeaderVoltageChannelB, cut == CursorUnitType.VoltageChannelB, this);
            FrequencyItem = new CursorUnitListItemViewModel(CursorUnitType.Frequency, Strings.CursorUnitHeaderFrequency, cut == CursorUnitType.Frequency, this);
            TimeItem = new CursorUnitListItemViewModel(CursorUnitType.Time, Strings.CursorUnitHeaderTime, cut == CursorUnitType.Time, this);
                
            ObservableCollection<CursorUnitListItemViewModel> unititems;
            // The two unit lists differ only in their first entry, Frequency for FFT and Time for
            // scope. TimeItem and FrequencyItem are both built either way, but only the listed one
            // can become CheckedCursorUnitItem below.
            if (IsFFT)
            {
                unititems = new ObservableCollection<CursorUnitListItemViewModel>
                {
                    FrequencyItem,
                    new CursorUnitListItemViewModel(CursorUnitType.SamplesCount, Strings.CursorUnitHeaderSamples, cut == CursorUnitType.SamplesCount, this),
                    ChannelAItem,
                    ChannelBItem
                };
            }
            else
            {
                unititems = new ObservableCollection<CursorUnitListItemViewModel>
                {
                    TimeItem,
                    new CursorUnitListItemViewModel(CursorUnitType.SamplesCount, Strings.CursorUnitHeaderSamples, cut == CursorUnitType.SamplesCount, this),
                    ChannelAItem,
                    ChannelBItem
                };
            }
            // Only items in unititems are examined. A matching unit that is not in the list is not
            // recorded here, even though its IsChecked is true.
            foreach (CursorUnitListItemViewModel cl in unititems)
            {
                if (cl.IsChecked)
                {
                    CheckedCursorUnitItem = cl;
                }
                cl.ParentList = unititems;
            }
            // Subscribe with true keeps a strong reference from the aggregator, so this view model
            // stays reachable until DeregisterComponents unsubscribes.
            if (Coordinator != null) 
                Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Subscribe(OnCursorPositionMoved, true);
            // The A:/B: label stays collapsed here even if cut is a voltage unit; only a unit
            // selection runs RecalculateVoltageLabel.
            VoltageLabelVisibility = Visibility.Collapsed;
            CursorUnitsList = unititems;
            // No cursor group is set yet at this point, so this normally fills DifferenceValue
            // with the empty placeholder for the checked unit.
            RecalculateCursorPosition();
        }

       

        /// <summary>
        /// Mirrors the constructor. Without it, the global commands and the event aggregator would
        /// keep calling into a discarded instance.
        /// </summary>
        public override void DeregisterComponents()
        {
            var glob = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            glob.CommandSelectCursor.UnregisterCommand(commandselectcursor);
            glob.CommandSelectCursorUnit.UnregisterCommand(commandselectcursorunit);
            // As with the subscription, this is skipped when Coordinator is null.
            if (Coordinator != null)
                Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Unsubscribe(OnCursorPositionMoved);
            base.DeregisterComponents();
        }

        /// <summary>
        /// Set from outside. It decides which move events apply and where positions come from;
        /// assigning it does not recalculate by itself.
        /// </summary>
        public CursorGroup UsedCursorGroup { get; set; }
        private string _signature;
        public string Signature { get { return _signature; } set { _signature = value; } }
        private ObservableCollection<CursorListItemViewModel> _cursorlist;
        public ObservableCollection<CursorListItemViewModel> CursorList
        {
            get { return _cursorlist; }
            set { _cursorlist = value; RaisePropertyChanged("CursorList"); }
        }
        private ObservableCollection<CursorUnitListItemViewModel> _cursorunitslist;
        public ObservableCollection<CursorUnitListItemViewModel> CursorUnitsList
        {
            get { return _cursorunitslist; }
            set { _cursorunitslist = value; RaisePropertyChanged("CursorUnitsList"); }
        }
        /*This Label Marks if the voltage of A or B is placed at the Label*/
        private string _voltagechannellabel;
        public string VoltageChannelLabel { get { return _voltagechannellabel; } set { if (_voltagechannellabel != value) { _voltagechannellabel = value; RaisePropertyChanged("VoltageChannelLabel"); } } }
        private Visibility _voltagelabelvisibility;
        public Visibility VoltageLabelVisibility { get { return _voltagelabelvisibility; } set { if (_voltagelabelvisibility != value) { _voltagelabelvisibility = value; RaisePropertyChanged("VoltageLabelVisibility"); } } }

        private Brush _selectedcolor;
        public Brush SelectedColor { get { return _selectedcolor; } set { if (_selectedcolor != value) { _selectedcolor = value; RaisePropertyChanged("SelectedColor"); } } }
        private String _selectedheader;
        public String SelectedHeader { get { return _selectedheader; } set { if (_selectedheader != value) { _selectedheader = value; RaisePropertyChanged("SelectedHeader"); } } }

        private string _differencevalue;
        public string DifferenceValue { get { return _differencevalue; } set { if (_differencevalue != value) { _differencevalue = value; RaisePropertyChanged("DifferenceValue"); } } }
        /*Commands*/
        private bool CommandSelectCursorCanExecute(object o)
        {
            // The command is shared by every instance, so a parameter that is not this instance's
            // item reports executable rather than blocking other instances; only this instance's
            // already checked cursor is disabled.
            CursorListItemViewModel c = o as CursorListItemViewModel;
            if(c == null)
                return true;
            if(c.Parent != this)
                return true;
            return !c.IsChecked;
        }

        /// <summary>
        /// Uncheck the old item, check the new one, copy its colour and header, recalculate, then
        /// raise CanExecuteChanged. The previously checked item becomes selectable again and the
        /// new one is disabled.
        /// </summary>
        public void CommandSelectCursorExecute(object o)
        {
            CursorListItemViewModel c = o as CursorListItemViewModel;
            if(c == null)
                return;
            if(c.Parent != this)
                return;
            if (c.IsChecked)
                return;
            // The old item is unchecked before the field is overwritten; reversing this order
            // would leave two cursors checked.
            CheckedCursorItem.IsChecked = false;
            CheckedCursorItem = c;
            CheckedCursorItem.IsChecked = true;
            SelectedColor = c.CursorColor;
            SelectedHeader = c.Header;
            RecalculateCursorPosition();
            commandselectcursor.RaiseCanExecuteChanged();
        }

        private bool CommandSelectCursorUnitCanExecute(object o)
        {
            // Same rule as for cursors: only this instance's checked unit is disabled.
            CursorUnitListItemViewModel c = o as CursorUnitListItemViewModel;
            if (c == null)
                return true;
            if (c.Parent != this)
                return true;
            return !c.IsChecked;
        }

        /// <summary>
        /// Apart from the cursor path, this also runs RecalculateVoltageLabel before the position
        /// is refreshed.
        /// </summary>
        private void CommandSelectCursorUnitExecute(object o)
        {
            CursorUnitListItemViewModel c = o as CursorUnitListItemViewModel;
            if (c == null)
                return;
            if (c.Parent != this)
                return;
            if (c.IsChecked)
                return;
            CheckedCursorUnitItem.IsChecked = false;
            CheckedCursorUnitItem = c;
            CheckedCursorUnitItem.IsChecked = true;
            RecalculateVoltageLabel();
            RecalculateCursorPosition();
            commandselectcursorunit.RaiseCanExecuteChanged();
        }

        void OnCursorPositionMoved(object ob)
        {
            // The payload is a tuple: Item1 is the FFT flag and Item4 the cursor group; Item2 and
            // Item3 are not read here. Other payload types are ignored.
            Tuple<bool, CursorType, int, CursorGroup> tup = ob as Tuple<bool, CursorType, int, CursorGroup>;
            if (tup == null)
                return;
            CursorGroup cg = tup.Item4;
            // Object.Equals is true when both are null. Example: a scope view with group G
            // recalculates for (false, …, G) and ignores (true, …, G) and moves of any other
            // group.
            if (Object.Equals(cg, UsedCursorGroup))
                if (tup.Item1 == IsFFT)
                    RecalculateCursorPosition();
        }

        /// <summary>
        /// A null measure disables both channel items and returns without recalculating or moving
        /// the checked unit.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            UsedMeasure = msr;
            if (UsedMeasure == null)
            {
                ChannelAItem.IsEnabled = false;
                ChannelBItem.IsEnabled = false;
                return;
            }
            // Example: AnalogChannelsCount 1 enables A and disables B; 0 disables both; 2 or more
            // enables both.
            ChannelAItem.IsEnabled = msr.AnalogChannelsCount >= 1;
            ChannelBItem.IsEnabled = msr.AnalogChannelsCount >= 2;
            // If the checked unit was just disabled (for example channel B on a one-channel
            // measure), selection falls back to Frequency in FFT mode or Time otherwise. The label
            // is not recalculated here.
            if (!CheckedCursorUnitItem.IsEnabled)
            {
                CheckedCursorUnitItem.IsChecked = false;
                if(IsFFT)
                    CheckedCursorUnitItem = FrequencyItem;
                else
                    CheckedCursorUnitItem = TimeItem;
                CheckedCursorUnitItem.IsChecked = true;
            }
            RecalculateCursorPosition();
        }

        /// <summary>
        /// Shows "A:" or "B:" for the voltage units. Any other unit only collapses the label, so
        /// the old text remains in VoltageChannelLabel.
        /// </summary>
        private void RecalculateVoltageLabel()
        {
            if (CheckedCursorUnitItem.CursorUnit == CursorUnitType.VoltageChannelA)
            {
                VoltageChannelLabel = "A:";
                VoltageLabelVisibility = Visibility.Visible;
                return;
            }
            if (CheckedCursorUnitItem.CursorUnit == CursorUnitType.VoltageChannelB)
            {
                VoltageChannelLabel = "B:";
                VoltageLabelVisibility = Visibility.Visible;
                return;
            }
            VoltageLabelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With a group, the value comes from the checked cursor kind in the checked unit; without
        /// one, CursorGroup supplies a placeholder for the unit alone. Both paths dereference the
        /// checked items.
        /// </summary>
        private void RecalculateCursorPosition()
        {
            if (UsedCursorGroup != null)
            {
                DifferenceValue = UsedCursorGroup.GetCursorPosition(CheckedCursorItem.CursorKind, CheckedCursorUnitItem.CursorUnit);
                return;
            }
            DifferenceValue = CursorGroup.GetCursorPositionEmpty(CheckedCursorUnitItem.CursorUnit);
        }
    }
}
