namespace ComponentsWPF.Device.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CommonServiceLocator;
    using Infrastructure;
    using Infrastructure.Base;
    using Infrastructure.Calculations;
    using Infrastructure.Calculations.Enums;
    using Infrastructure.Events;
    using Infrastructure.Interfaces;
    using Infrastructure.MeasureExtraData;
    using Unity;


    /// <summary>
    /// The balancing engine of the Balance tab: one row per measurement number (the initial run,
    /// one trial-mass run per plane, the result, which has no run of its own, then the trim runs).
    /// The selected row decides the History slot the next capture fills (option
    /// VibroMeasurementNumber); each run is evaluated by the BalanceCalculation and shown on the
    /// plane panels through BalanceMeasureChanged.
    /// </summary>
    public class BalanceViewModel : ViewModelBase
    {
        #region Private members

        private static readonly string[] SensorOptions = { "SensorA", "SensorB", "SensorC", "SensorD" };

        private readonly ObservableCollection<BalanceMeasurement> _measurementlist = new ObservableCollection<BalanceMeasurement>();
        private readonly List<ObservableCollection<BalanceDisbalancePoints>> _disbalancehistory = new List<ObservableCollection<BalanceDisbalancePoints>>();
        private readonly Sensor[] _sensors;
        private readonly int[] _vibrationunits = new int[BalancePlane.MaxCount];
        private BalanceCalculation _calculation;
        private int _selectedrowindex;
        private int _planescount;
        private int _speedunit;
        private int _headpoints;
        private bool _iscapturerunning;

        #endregion


        #region Constructors

        /// <summary>
        /// For the designer: one plane, a sensor slot for each plane.
        /// </summary>
        public BalanceViewModel(int tg)
            : this(tg, 1, BalancePlane.MaxCount)
        {
        }

        public BalanceViewModel(int tg, int planes, int sensors)
            : base(tg)
        {
            _planescount = planes;
            _sensors = new Sensor[sensors];
            for (int i = 0; i < BalancePlane.MaxCount; i++)
            {
                _disbalancehistory.Add(new ObservableCollection<BalanceDisbalancePoints>());
            }
            if (Coordinator != null)
            {
                _calculation = new BalanceCalculation(Coordinator.UsedHardware);
                Coordinator.LocalEventAggregator.GetEvent<VibroOptionChanged>().Subscribe(OnVibroOptionChanged, true);
            }
            _measurementlist.Add(NewRow());
        }

        #endregion


        #region Overrides

        public override void DeregisterComponents()
        {
            Coordinator.LocalEventAggregator.GetEvent<VibroOptionChanged>().Unsubscribe(OnVibroOptionChanged);
        }

        #endregion


        #region Public properties

        public int PlanesCount
        {
            get
            {
                return _planescount;
            }

            set
            {
                if (_planescount != value)
                {
                    _planescount = value;
                    RaisePropertyChanged("PlanesCount");
                }
            }
        }

        /// <summary>
        /// The sensors assigned to planes A to D (null where none is).
        /// </summary>
        public Sensor[] Sensors
        {
            get
            {
                return _sensors;
            }
        }

        public IList<BalanceMeasurement> MeasurementList
        {
            get
            {
                return _measurementlist;
            }
        }

        /// <summary>
        /// The row the plane panels show and the next capture fills.
        /// </summary>
        public int SelectedRowIndex
        {
            get
            {
                return _selectedrowindex;
            }

            set
            {
                if (value < 0 || value >= _measurementlist.Count)
                {
                    return;
                }
                _selectedrowindex = value;
                SetOption("VibroMeasurementNumber", HistoryIndex(_selectedrowindex));
                RaisePropertyChanged("SelectedRowIndex");
                PublishSelectedRow();
            }
        }

        #endregion


        #region Capture

        /// <summary>
        /// Evaluates the selected row's run when it is the one just stored in History; after the
        /// last trial run the result row follows.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            if (msr == null || _calculation == null || !(msr.ExtraData is BalanceExtraData))
            {
                return;
            }
            int row = _selectedrowindex;
            if (Coordinator.UsedHardware.History.IndexOf(msr) != HistoryIndex(row))
            {
                return;
            }
            double massTest = ((BalanceExtraData)msr.ExtraData).MassTest;
            UpdateRow(row, _calculation.MeasurementsGet(row), msr, massTest);
            if (_calculation.MeasurementTypeGet(row + 1) == MeasurementTypeEnum.Result)
            {
                if (_measurementlist.Count <= row + 1)
                {
                    _measurementlist.Add(NewRow());
                }
                UpdateRow(row + 1, _calculation.MeasurementsGet(row + 1), null, massTest);
            }
            PublishSelectedRow();
        }

        public void StartingCapture()
        {
            _iscapturerunning = true;
        }

        public void StoppingCapture()
        {
            _iscapturerunning = false;
            RefreshCommands();
        }

        /// <summary>
        /// A session is in progress once its initial run is measured.
        /// </summary>
        public bool VibroSessionInProgress()
        {
            return _measurementlist[0].HasResults;
        }

        /// <summary>
        /// The result row has no run of its own.
        /// </summary>
        public bool CanStartCapture()
        {
            return !_measurementlist[_selectedrowindex].IsResult;
        }

        public bool SelectingAllowed()
        {
            return !_iscapturerunning;
        }

        #endregion


        #region Commands

        /// <summary>
        /// "0" clear all, "1" clear the trim runs, "2" previous row, "3" next row.
        /// </summary>
        public bool CanCommandVibro(string cp)
        {
            switch (cp)
            {
                case "0":
                    return true;
                case "1":
                    return _measurementlist.Count > _planescount + 2;
                case "2":
                    return _selectedrowindex > 0;
                case "3":
                    return _selectedrowindex < BalanceCalculation.MaxMeasurementCount && _measurementlist[_selectedrowindex].HasResults;
            }
            return false;
        }

        public void CommandVibro(string cp)
        {
            switch (cp)
            {
                case "0":
                    ClearVibroSession(false);
                    break;
                case "1":
                    ClearVibroSession(true);
                    break;
                case "2":
                    SelectedRowIndex = _selectedrowindex - 1;
                    break;
                case "3":
                    GoNext();
                    break;
            }
        }

        /// <summary>
        /// Drops the rows and runs of the session, or with refineOnly only the trim runs after the
        /// result. A cleared session unlocks the options again.
        /// </summary>
        public void ClearVibroSession(bool refineOnly)
        {
            int keep = refineOnly ? Math.Min(_planescount + 2, _measurementlist.Count) : 0;
            while (_measurementlist.Count > keep)
            {
                _measurementlist.RemoveAt(_measurementlist.Count - 1);
            }
            foreach (ObservableCollection<BalanceDisbalancePoints> points in _disbalancehistory)
            {
                foreach (BalanceDisbalancePoints p in points.Where(p => int.Parse(p.Name) >= keep).ToList())
                {
                    points.Remove(p);
                }
            }
            if (Coordinator != null)
            {
                IVibroHardware hardware = Coordinator.UsedHardware as IVibroHardware;
                if (hardware != null)
                {
                    hardware.VibroSessionClear(refineOnly);
                }
                // A new calculation starts its vector averages afresh, so a trim taken again
                // in a cleared slot does not average with the dropped one.
                _calculation = new BalanceCalculation(Coordinator.UsedHardware);
            }
            if (_measurementlist.Count == 0)
            {
                _measurementlist.Add(NewRow());
            }
            SelectedRowIndex = _measurementlist.Count - 1;
            if (!refineOnly && !_iscapturerunning && Coordinator != null)
            {
                Coordinator.SetupAllOptions(true);
            }
            RefreshCommands();
        }

        /// <summary>
        /// Moves to the next row, adding it when it is new.
        /// </summary>
        public void GoNext()
        {
            if (_selectedrowindex + 1 >= _measurementlist.Count)
            {
                _measurementlist.Add(NewRow());
            }
            SelectedRowIndex = _selectedrowindex + 1;
            RefreshCommands();
        }

        #endregion


        #region Options and units

        /// <summary>
        /// Takes the head points and sensors from the options, and points the next capture at the
        /// selected row.
        /// </summary>
        public void SyncOptions()
        {
            if (Coordinator == null || Coordinator.HardwareOptions == null)
            {
                return;
            }
            OptionBag bag = Coordinator.HardwareOptions;
            _headpoints = bag.IntOption("HeadPoints");
            for (int i = 0; i < _sensors.Length && i < SensorOptions.Length; i++)
            {
                _sensors[i] = SensorAt(bag.IntOption(SensorOptions[i]));
            }
            SetOption("VibroMeasurementNumber", HistoryIndex(_selectedrowindex));
            Coordinator.GeneralNotification(this, "Sensors");
        }

        public void ChangeSpeedUnit(int unitIdx)
        {
            _speedunit = unitIdx;
            foreach (BalanceMeasurement m in _measurementlist)
            {
                m.ChangeSpeedUnit(unitIdx);
            }
        }

        public void ChangeVibrationUnit(int planeNr, int unitIdx)
        {
            _vibrationunits[planeNr] = unitIdx;
            foreach (BalanceMeasurement m in _measurementlist)
            {
                m.ChangeVibrationUnit(planeNr, unitIdx);
            }
        }

        #endregion


        #region Methods

        private void OnVibroOptionChanged(object ob)
        {
            var option = ob as Tuple<string, object>;
            if (option == null)
            {
                return;
            }
            if (option.Item1 == "HeadPoints")
            {
                // Rows added from now on get that many head masses.
                _headpoints = (int)option.Item2;
                return;
            }
            int plane = Array.IndexOf(SensorOptions, option.Item1);
            if (plane >= 0 && plane < _sensors.Length)
            {
                _sensors[plane] = SensorAt((int)option.Item2);
                Coordinator.GeneralNotification(this, "Sensors");
            }
        }

        private static Sensor SensorAt(int index)
        {
            SensorDB db = ServiceLocator.Current.GetInstance<IUnityContainer>().Resolve<SensorDB>();
            return index >= 0 && index < db.Count ? db[index] : null;
        }

        private BalanceMeasurement NewRow()
        {
            BalanceMeasurement m = new BalanceMeasurement(_headpoints, _sensors);
            m.ChangeSpeedUnit(_speedunit);
            for (int i = 0; i < BalancePlane.MaxCount; i++)
            {
                m.ChangeVibrationUnit(i, _vibrationunits[i]);
            }
            return m;
        }

        /// <summary>
        /// The History slot of a row: the result row shares the last trial run's slot.
        /// </summary>
        private int HistoryIndex(int row)
        {
            return _calculation != null ? _calculation.HistoryIndexGet(row) : row;
        }

        /// <summary>
        /// Fills a row from the calculation (and the run, for the signal values), with the test
        /// mass (normalized to g) in the unit it reads best in; the measured planes enter the
        /// polar history under the row's number.
        /// </summary>
        private void UpdateRow(int row, BalanceCalculation.Measurement[] results, Measure msr, double massTest)
        {
            BalanceMeasurement m = _measurementlist[row];
            int unit;
            OptionList units = OptionLists.GetOptionList(OptionListKey.olkMassUnits);
            m.MassTest = Helpers.DenormalizedMass(massTest, out unit, units);
            m.MassUnit = units[unit].DisplayValue as string;
            for (int i = 0; i < results.Length; i++)
            {
                m.UpdateFromPlaneMeasurementData(results[i], msr, i);
                if (m.IsResult)
                {
                    continue;
                }
                ObservableCollection<BalanceDisbalancePoints> points = _disbalancehistory[i];
                foreach (BalanceDisbalancePoints p in points.Where(p => p.Name == row.ToString()).ToList())
                {
                    points.Remove(p);
                }
                points.Add(new BalanceDisbalancePoints(row, m.BalancePlanes[i]));
            }
            RefreshCommands();
        }

        private void PublishSelectedRow()
        {
            if (Coordinator == null)
            {
                return;
            }
            BalanceMeasurement m = _measurementlist[_selectedrowindex];
            Coordinator.LocalEventAggregator.GetEvent<BalanceMeasureChanged>().Publish(
                new Tuple<BalanceMeasurement, List<BalancePlane>, List<ObservableCollection<BalanceDisbalancePoints>>>(
                    m, m.BalancePlanes.ToList(), _disbalancehistory));
        }

        private void RefreshCommands()
        {
            if (Coordinator != null && Coordinator.Commandvibro != null)
            {
                Coordinator.Commandvibro.RaiseCanExecuteChanged();
            }
        }

        #endregion
    }
}
