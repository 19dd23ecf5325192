/*
 * Shows the difference between two chosen cursors, in a chosen unit, as text for the view. The
 * constructor builds two cursor lists and one unit list and remembers the item checked in each. It
 * also registers its two selection commands with the global composite commands and subscribes to
 * cursor moves on the coordinator's local event aggregator. Selecting a cursor or a unit moves the
 * check mark and recomputes DifferenceValue from UsedCursorGroup, while a cursor move recomputes
 * only when its group and FFT flag match this instance. InitFromMeasure enables the channel units
 * by analog channel count, and DeregisterComponents undoes the registrations and the subscription.
 */
namespace ComponentsWPF.Device.ViewModels
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows.Input;
    using System.Windows;
    using System.Windows.Media;


	using Microsoft.Practices.Prism;
	using Microsoft.Practices.Prism.Commands;
    using CommonServiceLocator;

	using Components;
	using Infrastructure;
	using Infrastructure.Base;
	using Infrastructure.Commands;
	using Infrastructure.Calculations;
    using Infrastructure.Events;
    using CursorType = Infrastructure.CursorType;

	using Infrastructure.Resources;

    public class CursorsDifferenceViewModel : ViewModelBase
    {
        /// <summary>
        /// When true the cursor lists leave out T; it is copied from the FFT flag in the
        /// constructor and is not changed anywhere else.
        /// </summary>
        private bool CursorTDisabled; //Если FFT, то курсора T нет

		private CoordinatorDelegateCommand<object> commandselectcursor;
		private CoordinatorDelegateCommand<object> commandselectcursorunit;

		/// <summary>
		/// Currently checked item in CursorList1. The selection command and
		/// RecalculateCursorDifference dereference it, so the constructor's C1 must match one of
		/// the listed cursor types for it to be set; T is not listed in FFT mode.
		/// </summary>
		private CursorListItemViewModel CheckedCursorItem1;
		/// <summary>
		/// Same role as CheckedCursorItem1, for CursorList2 and the constructor's C2.
		/// </summary>
		private CursorListItemViewModel CheckedCursorItem2;
		/// <summary>
		/// Currently checked unit, read by every recalculation including the one at the end of the
		/// constructor. The constructor's cut must therefore name a unit present in the list built
		/// for the current mode, and Time and SamplesCount exist only outside FFT.
		/// </summary>
		private CursorUnitListItemViewModel CheckedCursorUnitItem;
        /// <summary>
        /// Selects the list layout and is compared with the FFT flag carried by
        /// CursorPositionMoved, so time-domain and FFT instances ignore each other's cursor moves.
        /// </summary>
        private bool IsFFT;
        /// <summary>
        /// These three units exist in both layouts, so they are kept as fields. InitFromMeasure
        /// toggles the channel items and falls back to FrequencyItem when the checked unit becomes
        /// disabled.
        /// </summary>
        private CursorUnitListItemViewModel FrequencyItem;
        private CursorUnitListItemViewModel ChannelAItem;
        private CursorUnitListItemViewModel ChannelBItem;
        private Infrastructure.Calculations.Measure UsedMeasure;


        /// <summary>
        /// Source of the difference text; null gives the per-unit empty text. Setting it does not
        /// recompute, so a new group shows only after the next selection, matching cursor move or
        /// InitFromMeasure call. Each move event's group is compared with it through Object.Equals.
        /// </summary>
        public Infrastructure.Calculations.CursorGroup UsedCursorGroup { get; set; }

        private string _signature;

        /// <summary>
        /// Unlike the list and display properties, it raises no change notification.
        /// </summary>
        public string Signature
        {
            get
            {
                return this._signature;
            }
            set
            {
                this._signature = value;
            }
        }


        /// <summary>
        /// Данные выбора элементов
        /// </summary>
        private ObservableCollection<CursorListItemViewModel> _cursorlist1;
        /// <summary>
        /// The setter notifies even when the same collection is assigned again. The constructor
        /// assigns each list once, after the check marks and ParentList links are in place.
        /// </summary>
        public ObservableCollection<CursorListItemViewModel> CursorList1
        {
            get
            {
                return this._cursorlist1;
            }
            set
            {
                this._cursorlist1 = value;
                RaisePropertyChanged(() => CursorList1);
            }
        }


        private ObservableCollection<CursorListItemViewModel> _cursorlist2;
        public ObservableCollection<CursorListItemViewModel> CursorList2
        {
            get
            {
                return this._cursorlist2;
            }
            set
            {
                this._cursorlist2 = value;
                RaisePropertyChanged(() => CursorList2);
            }
        }


		private ObservableCollection<CursorUnitListItemViewModel> _cursorunitslist;
        public ObservableCollection<CursorUnitListItemViewModel> CursorUnitsList
        {
            get
            {
                return this._cursorunitslist;
            }
            set
            {
                this._cursorunitslist = value;
                RaisePropertyChanged(() => CursorUnitsList);
            }
        }


		private string _voltagechannellabel;
		/// <summary>
		/// Set to "A:" or "B:" by RecalculateVoltageLabel; when the label is collapsed the text is
		/// left as it was.
		/// </summary>
		public string VoltageChannelLabel
		{
			get
			{
				return this._voltagechannellabel;
			}
			set
			{
				if (this._voltagechannellabel != value)
				{
					this._voltagechannellabel = value;
					RaisePropertyChanged(() => VoltageChannelLabel);
				}
			}
		}

		private Visibility _voltagelabelvisibility;
		/// <summary>
		/// Starts Collapsed in the constructor and becomes Visible only while a voltage unit is
		/// checked through the unit command.
		/// </summary>
		public Visibility VoltageLabelVisibility
		{
			get
			{
				return this._voltagelabelvisibility;
			}
			set
			{
				if (this._voltagelabelvisibility != value)
				{
					this._voltagelabelvisibility = value;
					RaisePropertyChanged(() => VoltageLabelVisibility);
				}
			}
		}


		private Brush _selectedcolor1;
		/// <summary>
		/// Brush and header of the cursor checked in list 1 are copied from the item, so the view
		/// can show the current choice without searching the list; list 2 has the same pair below.
		/// </summary>
		public Brush SelectedColor1
		{
			get
			{
				return this._selectedcolor1;
			}
			set
			{
				if (this._selectedcolor1 != value)
				{
					this._selectedcolor1 = value;
					RaisePropertyChanged(() => SelectedColor1);
				}
			}
		}

		private Brush _selectedcolor2;
		public Brush SelectedColor2
		{
			get
			{
				return this._selectedcolor2;
			}
			set
			{
				if (this._selectedcolor2 != value)
				{
					this._selectedcolor2 = value;
					RaisePropertyChanged(() => SelectedColor2);
				}
			}
		}


		private string _selectedheader1;
		public string SelectedHeader1
		{
			get
			{
				return this._selectedheader1;
			}
			set
			{
				if (this._selectedheader1 != value)
				{
					this._selectedheader1 = value;
					RaisePropertyChanged(() => SelectedHeader1);
				}
			}
		}

		private string _selectedheader2;
		public string SelectedHeader2
		{
			get
			{
				return this._selectedheader2;
			}
			set
			{
				if (this._selectedheader2 != value)
				{
					this._selectedheader2 = value;
					RaisePropertyChanged(() => SelectedHeader2);
				}
			}
		}


        private string _differencevalue;
        /// <summary>
        /// Text produced by CursorGroup for the checked cursors and unit. The equality check
        /// suppresses a notification when a recalculation gives the same text, for example after a
        /// move that leaves the difference unchanged.
        /// </summary>
        public string DifferenceValue
        {
            get
            {
                return this._differencevalue;
            }
            set
            {
                if (this._differencevalue != value)
                {
                    this._differencevalue = value;
                    RaisePropertyChanged(() => DifferenceValue);
                }
            }
        }

        /// <summary>
        /// Конструктор вьюмодели разности курсоров
        /// </summary>
        /// <param name="tg">
        /// The tg.
        /// </param>
        public CursorsDifferenceViewModel(int tg, bool isf, CursorType C1, CursorType C2, CursorUnitType cut) :
                                        base(tg)
        {
            // CursorTDisabled follows the FFT flag: FFT lists offer X, Y and Z only, while
            // time-domain lists also offer T.
            this.IsFFT = isf;
            this.CursorTDisabled = this.IsFFT;

            // Both commands are routed through the coordinator and filtered by their CanExecute
            // methods. The instances are kept in fields so DeregisterComponents can unregister
            // exactly these objects.
            this.commandselectcursor = new CoordinatorDelegateCommand<object>(this.Coordinator, this.CommandSelectCursorExecute, this.CommandSelectCursorCanExecute);
            this.commandselectcursorunit = new CoordinatorDelegateCommand<object>(this.Coordinator, this.CommandSelectCursorUnitExecute, this.CommandSelectCursorUnitCanExecute);

            // Because the commands are registered with the global composite commands, a selection
            // from any view reaches every registered instance. That is why the Execute and
            // CanExecute methods check that the item's Parent is this instance.
            GlobalCommandsProxy cp = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            cp.CommandSelectCursor.RegisterCommand(this.commandselectcursor);
            cp.CommandSelectCursorUnit.RegisterCommand(this.commandselectcursorunit);

            //Сделаем списки выбора курсоров
			ObservableCollection<CursorListItemViewModel> cm1, cm2;
			// An item starts checked when its type equals C1 or C2, so at most one item per list
			// starts checked. Example: C1 = Y and C2 = X leave Y checked in list 1 and X checked
			// in list 2.
			if (this.CursorTDisabled)
			{
				cm1 = new ObservableCollection<CursorListItemViewModel>(new CursorListItemViewModel[]
				{
					new CursorListItemViewModel(CursorType.X, "X", Constants.CursorXColor, (C1 == CursorType.X), this),
					new CursorListItemViewModel(CursorType.Y, "Y", Constants.CursorYColor, (C1 == CursorType.Y), this),
					new CursorListItemViewModel(CursorType.Z, "Z", Constants.CursorZColor, (C1 == CursorType.Z), this),
				});

				cm2 = new ObservableCollection<CursorListItemViewModel>(new CursorListItemViewModel[]
				{
					new CursorListItemViewModel(CursorType.X, "X", Constants.CursorXColor, (C2 == CursorType.X), this),
					new CursorListItemViewModel(CursorType.Y, "Y", Constants.CursorYColor, (C2 == CursorType.Y), this),
					new CursorListItemViewModel(CursorType.Z, "Z", Constants.CursorZColor, (C2 == CursorType.Z), this),
				});
			}
			else
			{
				cm1 = new ObservableCollection<CursorListItemViewModel>(new CursorListItemViewModel[]
				{
					new CursorListItemViewModel(CursorType.X, "X", Constants.CursorXColor, (C1 == CursorType.X), this),
					new CursorListItemViewModel(CursorType.Y, "Y", Constants.CursorYColor, (C1 == CursorType.Y), this),
					new CursorListItemViewModel(CursorType.Z, "Z", Constants.CursorZColor, (C1 == CursorType.Z), this),
					new CursorListItemViewModel(CursorType.T, "T", Constants.CursorTColor, (C1 == CursorType.T), this),
				});

				cm2 = new ObservableCollection<CursorListItemViewModel>(new CursorListItemViewModel[]
				{
					new CursorListItemViewModel(CursorType.X, "X", Constants.CursorXColor, (C2 == CursorType.X), this),
					new CursorListItemViewModel(CursorType.Y, "Y", Constants.CursorYColor, (C2 == CursorType.Y), this),
					new CursorListItemViewModel(CursorType.Z, "Z", Constants.CursorZColor, (C2 == CursorType.Z), this),
					new CursorListItemViewModel(CursorType.T, "T", Constants.CursorTColor, (C2 == CursorType.T), this),
				});
			}

            // ParentList lets the commands tell list 1 from list 2, since both lists hold items of
            // the same cursor types with the same parent.
            foreach (CursorListItemViewModel v in cm1)
            {
                if (v.IsChecked)
                {
                    this.SelectedColor1 = v.CursorColor;
                    this.SelectedHeader1 = v.Header;
                    this.CheckedCursorItem1 = v;
                }

                v.ParentList = cm1;
            }

            foreach (CursorListItemViewModel v in cm2)
            {
                if (v.IsChecked)
                {
                    this.SelectedColor2 = v.CursorColor;
                    this.SelectedHeader2 = v.Header;
                    this.CheckedCursorItem2 = v;
                }

                v.ParentList = cm2;
            }

            this.CursorList1 = cm1;
            this.CursorList2 = cm2;



			// Channel and frequency items are created once and placed into whichever layout is
			// built, so the fields refer to items that are actually in the displayed list.
			this.ChannelAItem = new CursorUnitListItemViewModel(CursorUnitType.VoltageChannelA, Strings.CursorUnitHeaderVoltageChannelA, (cut == CursorUnitType.VoltageChannelA), this);
			this.ChannelBItem = new CursorUnitListItemViewModel(CursorUnitType.VoltageChannelB, Strings.CursorUnitHeaderVoltageChannelB, (cut == CursorUnitType.VoltageChannelB), this);
            this.FrequencyItem = new CursorUnitListItemViewModel(CursorUnitType.Frequency, Strings.CursorUnitHeaderFrequency, (cut == CursorUnitType.Frequency), this);

			ObservableCollection<CursorUnitListItemViewModel> unititems;
            // FFT offers Frequency, channel A and channel B. The time domain adds Time and
            // SamplesCount, whose items are not kept in fields.
            if (this.IsFFT)
            {
                unititems = new ObservableCollection<CursorUnitListItemViewModel>(new CursorUnitListItemViewModel[]
                {
                    this.FrequencyItem,
					this.ChannelAItem,
					this.ChannelBItem,
                });
            }
            else
            {
				unititems = new ObservableCollection<CursorUnitListItemViewModel>(new CursorUnitListItemViewModel[]
				{
					new CursorUnitListItemViewModel(CursorUnitType.Time, Strings.CursorUnitHeaderTime, (cut == CursorUnitType.Time), this),
					this.FrequencyItem,
					new CursorUnitListItemViewModel(CursorUnitType.SamplesCount, Strings.CursorUnitHeaderSamples, (cut == CursorUnitType.SamplesCount), this),
					this.ChannelAItem,
					this.ChannelBItem,
				});
			}

            // Records the checked unit and links every unit to its list, mirroring the cursor
            // loops.
            foreach (CursorUnitListItemViewModel v in unititems)
            {
                if (v.IsChecked)
                {
                    this.CheckedCursorUnitItem = v;
                }

                v.ParentList = unititems;
            }

            //SubscribeEvents
            if (this.Coordinator != null)
            {
                // The second argument keeps a strong reference to this instance in the aggregator
                // until DeregisterComponents unsubscribes.
                this.Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Subscribe(this.OnCursorPositionMoved, true);
            }

            // The label stays collapsed here even when cut is a voltage unit, because it is only
            // recalculated when a unit is selected through the command.
            this.VoltageLabelVisibility = Visibility.Collapsed;

			this.CursorUnitsList = unititems;

			// UsedCursorGroup is still null at this point, so this fills DifferenceValue with the
			// empty text for the initial unit.
			this.RecalculateCursorDifference();

        }

        /// <summary>
        /// Reverses the constructor's registrations: both command registrations and the
        /// CursorPositionMoved subscription, then the base cleanup.
        /// </summary>
        public override void DeregisterComponents()
        {
            GlobalCommandsProxy cp = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            cp.CommandSelectCursor.UnregisterCommand(this.commandselectcursor);
            cp.CommandSelectCursorUnit.UnregisterCommand(this.commandselectcursorunit);

            this.Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Unsubscribe(this.OnCursorPositionMoved);

            base.DeregisterComponents();
        }


		/// <summary>
		/// Returns false only for an already checked item that belongs to this instance and sits in
		/// one of its two lists, so clicking the current choice is disabled. Anything else returns
		/// true, so this instance does not block the composite command for items owned by other
		/// instances.
		/// </summary>
		private bool CommandSelectCursorCanExecute(object o)
		{
            CursorListItemViewModel ch = o as CursorListItemViewModel;
            if (ch != null && ch.Parent == this)
            {
                if (ch.ParentList == this.CursorList1 || ch.ParentList == this.CursorList2)
                {
                    return !ch.IsChecked;
                }
            }

			return true;
		}

		/// <summary>
		/// Moves the check mark within the item's own list, copies its colour and header,
		/// recomputes the difference and raises CanExecuteChanged so the old item becomes
		/// selectable and the new one does not. Example: with X checked in list 1, choosing Z
		/// unchecks X, checks Z and sets SelectedHeader1 to "Z".
		/// </summary>
		public void CommandSelectCursorExecute(object o)
		{
            CursorListItemViewModel ch = o as CursorListItemViewModel;
            if (ch != null && ch.Parent == this)
            {
                if (ch.ParentList == this.CursorList1 || ch.ParentList == this.CursorList2)
                {
                    if (!ch.IsChecked)
                    {
                        if (ch.ParentList == this.CursorList1)
                        {
                            this.CheckedCursorItem1.IsChecked = false;
                            this.CheckedCursorItem1 = ch;
                            this.CheckedCursorItem1.IsChecked = true;
                            this.SelectedColor1 = ch.CursorColor;
                            this.SelectedHeader1 = ch.Header;
                        }
                        else
                        {
                            this.CheckedCursorItem2.IsChecked = false;
                            this.CheckedCursorItem2 = ch;
                            this.CheckedCursorItem2.IsChecked = true;
                            this.SelectedColor2 = ch.CursorColor;
                            this.SelectedHeader2 = ch.Header;
                        }

                        this.RecalculateCursorDifference();
                        this.commandselectcursor.RaiseCanExecuteChanged();
                    }
                }
            }
		}

		/// <summary>
		/// Same rule as for cursors: only an already checked unit of this instance is refused.
		/// </summary>
		private bool CommandSelectCursorUnitCanExecute(object o)
		{
            CursorUnitListItemViewModel ch = o as CursorUnitListItemViewModel;
            if (ch == null || ch.Parent != this)
                return true;

            return !ch.IsChecked;
		}

        /// <summary>
        /// Swaps the checked unit, then refreshes both the voltage label and the difference for the
        /// new unit.
        /// </summary>
        private void CommandSelectCursorUnitExecute(object o)
        {
            CursorUnitListItemViewModel ch = o as CursorUnitListItemViewModel;
            if (ch != null && ch.Parent == this)
            {
                if (!ch.IsChecked)
                {
                    this.CheckedCursorUnitItem.IsChecked = false;
                    this.CheckedCursorUnitItem = ch;
                    this.CheckedCursorUnitItem.IsChecked = true;

					this.RecalculateVoltageLabel();
					this.RecalculateCursorDifference();
                    this.commandselectcursorunit.RaiseCanExecuteChanged();
                }
			}
		}



        /// <summary>
        /// The payload is read as a tuple whose first item is the FFT flag and whose fourth is the
        /// moved cursor's group. The cursor type and the integer are not used, so any cursor move
        /// in the matching group triggers a recalculation, and any other payload type is ignored.
        /// </summary>
        private void OnCursorPositionMoved(object ob)
        {
            Tuple<bool, CursorType, int, CursorGroup> o = ob as Tuple<bool, CursorType, int, CursorGroup>;
            if (o != null)
            {
                CursorGroup changedgroup = o.Item4;
                // Object.Equals also treats two null groups as equal, so an instance without a
                // group reacts to moves whose group is null and recomputes its empty text.
                if ( Object.Equals(changedgroup, this.UsedCursorGroup) && o.Item1 == this.IsFFT)
                {
                    this.RecalculateCursorDifference();
                }
            }
        }


        /// <summary>
        /// Enables the channel units by the number of analog channels and moves the check to
        /// Frequency when the checked unit becomes disabled. Example: with one analog channel, A is
        /// enabled and B disabled, so a checked B falls back to Frequency.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            this.UsedMeasure = msr;
            // A null measure disables both channels and returns without moving the check or
            // recalculating.
            if (this.UsedMeasure == null)
            {
                this.ChannelAItem.IsEnabled = false;
                this.ChannelBItem.IsEnabled = false;
                return;
            }

            this.ChannelAItem.IsEnabled = (msr.AnalogChannelsCount >= 1);
            this.ChannelBItem.IsEnabled = (msr.AnalogChannelsCount >= 2);

			if (!this.CheckedCursorUnitItem.IsEnabled)
            {
                this.CheckedCursorUnitItem.IsChecked = false;
                this.CheckedCursorUnitItem = this.FrequencyItem;
                this.CheckedCursorUnitItem.IsChecked = true;
            }

			this.RecalculateCursorDifference();
        }


		/// <summary>
		/// Units A and B show their letter; any other unit collapses the label.
		/// </summary>
		private void RecalculateVoltageLabel()
		{
			if (this.CheckedCursorUnitItem.CursorUnit == CursorUnitType.VoltageChannelA)
			{
				this.VoltageChannelLabel = "A:";
				this.VoltageLabelVisibility = Visibility.Visible;

				return;
			}


			if (this.CheckedCursorUnitItem.CursorUnit == CursorUnitType.VoltageChannelB)
			{
				this.VoltageChannelLabel = "B:";
				this.VoltageLabelVisibility = Visibility.Visible;

				return;
			}

			this.VoltageLabelVisibility = Visibility.Collapsed;
		}

        /// <summary>
        /// Formatting is delegated to CursorGroup using the two checked cursor kinds and the
        /// checked unit; without a group, only the unit decides the text.
        /// </summary>
        private void RecalculateCursorDifference()
        {
            if (this.UsedCursorGroup != null)
            {
                this.DifferenceValue = this.UsedCursorGroup.GetCursorDifference(this.CheckedCursorItem1.CursorKind,
                                                                                this.CheckedCursorItem2.CursorKind,
                                                                                this.CheckedCursorUnitItem.CursorUnit);
            }
            else
            {
                this.DifferenceValue = CursorGroup.GetCursorDifferenceEmpty(this.CheckedCursorUnitItem.CursorUnit);
            }
        }
    }
}
