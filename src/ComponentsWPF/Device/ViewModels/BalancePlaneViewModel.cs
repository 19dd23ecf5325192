/*
 * Turns one balance plane's measurement into drawing values for a polar view: a circle diameter, a
 * dash pattern that traces the plane angle around that circle, a signed angle and a
 * direction-arrow path. The view model subscribes to rotation-direction and balance-measurement
 * events on the coordinator's local aggregator. It picks its own plane out of each measurement
 * payload by the plane number derived from Signature. SetupMeasurementData is the central
 * recalculation; it runs on construction, when ViewSize or PlaneData change, and after each event,
 * and it also makes every history point and balance mass recompute for the current size and
 * direction. ChangeRotationDirection only publishes; IsClockwise changes when the event arrives at
 * OnRotationDirectionChanged. DeregisterComponents removes both subscriptions.
 */
namespace ComponentsWPF.Device.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;

    using Infrastructure;
    using Infrastructure.Base;
    using Infrastructure.Calculations;
    using Infrastructure.Events;


    public class BalancePlaneViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Blank border on every side of the drawing. The usable draw size is ViewSize minus twice
        /// this value, so a ViewSize of 300 gives 240.
        /// </summary>
        private const double OuterMargin = 30d;
        private const double ArrowLength = 20d;
        private const double ArrowWidth = 10d;
        /// <summary>
        /// Angle in degrees of the arc drawn behind the arrowhead in GenerateArrowGeometry.
        /// </summary>
        private const double ArrowSegmentAngle = 18d;

        #endregion


        #region Private members

        /// <summary>
        /// Sets the sign of RealAngle, the angle labels, the arrow shape and the dash layout. The
        /// constructor starts it as true.
        /// </summary>
        private bool IsClockwise;
        private string _signature;
        private ObservableCollection<BalanceMass> _balancemasses;
        private string _planeheader;
        private ObservableCollection<BalanceDisbalancePoints> _disbalancehistory;
        private double _viewsize;
        private double _percentagevalue;
        private double _realangle;
        private DoubleCollection _dasharray;
        private double _circlediameter;
        private BalancePlane _planedata;

        #endregion


        #region Constructors

        /// <summary>
        /// IsClockwise and ScaleFactor are set before the first SetupMeasurementData call. A
        /// ScaleFactor left at its default of 0 would make PercentageValue, and so the circle,
        /// always zero. PlaneData is still null at this point, so that first call only zeroes
        /// CircleDiameter and RealAngle.
        /// </summary>
        public BalancePlaneViewModel(int tg)
            : base(tg)
        {
            if (Coordinator != null)
            {
                Coordinator.LocalEventAggregator.GetEvent<RotationDirectionChanged>().Subscribe(OnRotationDirectionChanged, true);
                Coordinator.LocalEventAggregator.GetEvent<BalanceMeasureChanged>().Subscribe(OnBalanceMeasureChanged, true);
            }
            IsClockwise = true;
            ScaleFactor = 1d;
            SetupMeasurementData();
        }

        #endregion


        #region Overrides

        public override void DeregisterComponents()
        {
            Coordinator.LocalEventAggregator.GetEvent<RotationDirectionChanged>().Unsubscribe(OnRotationDirectionChanged);
            Coordinator.LocalEventAggregator.GetEvent<BalanceMeasureChanged>().Unsubscribe(OnBalanceMeasureChanged);
        }

        #endregion


        #region Visibility properties

        /// <summary>
        /// Hidden unless results exist, the parent is in measurement or tuning mode, and the
        /// balance angles are valid.
        /// </summary>
        public Visibility DisbalanceCircleVisible
        {
            get
            {
                if (!IsValid || (!IsMeasurement && !IsTunning) || !BalanceAnglesValid)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public Visibility DisbalanceVectorVisible
        {
            get
            {
                if (!IsValid || (!IsMeasurement && !IsTunning) || !BalanceAnglesValid)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Stricter than the other vectors: it shows in measurement mode only, not in tuning mode.
        /// </summary>
        public Visibility DisbalanceFullVectorVisible
        {
            get
            {
                if (!IsValid || !IsMeasurement || !BalanceAnglesValid)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        public Visibility MassPointsVisible
        {
            get
            {
                if (!BalanceAnglesValid)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Never hidden.
        /// </summary>
        public Visibility DisbalanceHistoryVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }

        #endregion


        #region Public properties

        public string Signature
        {
            get
            {
                return _signature;
            }

            set
            {
                _signature = value;
            }
        }

        public ObservableCollection<BalanceMass> BalanceMasses
        {
            get
            {
                return _balancemasses;
            }

            set
            {
                _balancemasses = value;
                RaisePropertyChanged("BalanceMasses");
            }
        }

        public string PlaneHeader
        {
            get
            {
                return _planeheader;
            }

            set
            {
                if (_planeheader != value)
                {
                    _planeheader = value;
                    // PlaneHeaderBrush is announced too, because it is derived from the header.
                    RaisePropertyChanged(new[] { "PlaneHeader", "PlaneHeaderBrush" });
                }
            }
        }

        public SolidColorBrush PlaneHeaderBrush
        {
            get
            {
                // Headers "A" and "C" use the channel A brush. Every other header, including null,
                // uses the channel B brush.
                if (PlaneHeader == "A" || PlaneHeader == "C")
                {
                    return Constants.AnalogChannelABrush;
                }
                return Constants.AnalogChannelBBrush;
            }
        }

        public string AngleLabelTop
        {
            get
            {
                return IsClockwise ? "90°" : "270°";
            }
        }

        public string AngleLabelBottom
        {
            get
            {
                return IsClockwise ? "270°" : "90°";
            }
        }

        public string ArrowPathData
        {
            get
            {
                return GenerateArrowGeometry();
            }
        }

        public Visibility CWVisibility
        {
            get
            {
                return IsClockwise ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ACWVisibility
        {
            get
            {
                return IsClockwise ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public double ArrowShiftAngle
        {
            get
            {
                return IsClockwise ? 54d : 36d;
            }
        }

        public ObservableCollection<BalanceDisbalancePoints> DisbalanceHistory
        {
            get
            {
                return _disbalancehistory;
            }

            set
            {
                if (_disbalancehistory != value)
                {
                    _disbalancehistory = value;
                    RaisePropertyChanged("DisbalanceHistory");
                }
            }
        }

        public double ViewSize
        {
            get
            {
                return _viewsize;
            }

            set
            {
                if (_viewsize != value)
                {
                    _viewsize = value;
                    SetupMeasurementData();
                    // SetupMeasurementData rescales the circle and dashes for the new size, and
                    // ArrowPathData is announced because the arrow geometry depends on ViewSize.
                    RaisePropertyChanged(new[] { "IsClockwise", "AngleLabelTop", "AngleLabelBottom", "CWVisibility", "ACWVisibility", "ArrowPathData", "ArrowShiftAngle" });
                }
            }
        }

        public double PercentageValue
        {
            get
            {
                return _percentagevalue;
            }

            set
            {
                if (_percentagevalue != value)
                {
                    _percentagevalue = value;
                }
                // The notification is raised on every assignment, even when the value does not
                // change.
                RaisePropertyChanged("PercentageValue");
            }
        }

        /// <summary>
        /// Multiplies the disbalance fraction before it is capped at 1. A new value takes effect
        /// only at the next SetupMeasurementData.
        /// </summary>
        public double ScaleFactor { get; set; }

        /// <summary>
        /// Plane angle negated when clockwise. For example, 30 becomes -30 when clockwise and stays
        /// 30 when anticlockwise.
        /// </summary>
        public double RealAngle
        {
            get
            {
                return _realangle;
            }

            private set
            {
                _realangle = value;
                RaisePropertyChanged("RealAngle");
            }
        }

        public DoubleCollection DashArray
        {
            get
            {
                return _dasharray;
            }

            private set
            {
                _dasharray = value;
                RaisePropertyChanged("DashArray");
            }
        }

        public double CircleDiameter
        {
            get
            {
                return _circlediameter;
            }

            private set
            {
                if (_circlediameter != value)
                {
                    _circlediameter = value;
                    RaisePropertyChanged("CircleDiameter");
                }
            }
        }

        public BalancePlane PlaneData
        {
            get
            {
                return _planedata;
            }

            // The setter recalculates the drawing values but raises no notification for PlaneData
            // itself.
            set
            {
                _planedata = value;
                SetupMeasurementData();
            }
        }

        #endregion


        #region Private properties

        /// <summary>
        /// This flag and the four below are false whenever PlaneData or its Parent is null, so the
        /// disbalance visuals stay hidden until a measurement is attached.
        /// </summary>
        private bool IsMeasurement
        {
            get
            {
                return PlaneData != null && PlaneData.Parent != null && PlaneData.Parent.IsMeasurement;
            }
        }

        private bool IsResult
        {
            get
            {
                return PlaneData != null && PlaneData.Parent != null && PlaneData.Parent.IsResult;
            }
        }

        private bool IsTunning
        {
            get
            {
                return PlaneData != null && PlaneData.Parent != null && PlaneData.Parent.IsTunning;
            }
        }

        private bool IsValid
        {
            get
            {
                return PlaneData != null && PlaneData.Parent != null && PlaneData.Parent.HasResults;
            }
        }

        private bool BalanceAnglesValid
        {
            get
            {
                return PlaneData != null && PlaneData.Parent != null && PlaneData.Parent.BalanceAnglesValid;
            }
        }

        #endregion


        #region Methods

        public void ChangeRotationDirection()
        {
            // Publishes the opposite of the current direction and leaves IsClockwise unchanged.
            // When Coordinator is null, nothing happens.
            string direction = IsClockwise ? "ACW" : "CW";
            if (Coordinator != null)
            {
                Coordinator.LocalEventAggregator.GetEvent<RotationDirectionChanged>().Publish(direction);
            }
        }

        private void OnRotationDirectionChanged(string s)
        {
            // Any string other than "CW" is treated as anticlockwise.
            IsClockwise = s == "CW";
            SetupMeasurementData();
            RaisePropertyChanged(new[] { "AngleLabelTop", "AngleLabelBottom", "CWVisibility", "ACWVisibility", "ArrowPathData", "ArrowShiftAngle" });
        }

        private void OnBalanceMeasureChanged(object ob)
        {
            // Expects a tuple of (measurement, planes per number, histories per number). Any other
            // payload is ignored.
            var data = ob as Tuple<BalanceMeasurement, List<BalancePlane>, List<ObservableCollection<BalanceDisbalancePoints>>>;
            if (data == null)
            {
                return;
            }

            // Only Item2's count is checked; Item3 is read at the same index.
            int planeNr = BalancePlane.GetPlaneNr(Signature);
            if (planeNr >= 0 && data.Item2.Count > planeNr)
            {
                DisbalanceHistory = data.Item3[planeNr];
                // Keeps the old parent, so a payload without a measurement does not detach the
                // plane from its parent. Note that Parent is assigned on the plane object taken
                // from the payload.
                BalanceMeasurement previousParent = PlaneData == null ? null : PlaneData.Parent;
                // The history is assigned first, so the recalculation triggered by this setter
                // already rescales the new history points.
                PlaneData = data.Item2[planeNr];
                if (PlaneData != null)
                {
                    PlaneData.Parent = data.Item1 ?? previousParent;
                }
                SetupMeasurementData();
            }
            // Raised even when the plane number is out of range, because visibility depends on the
            // parent flags, not only on the plane.
            RaisePropertyChanged(new[] { "DisbalanceCircleVisible", "DisbalanceVectorVisible", "CircleDiameter", "DisbalanceFullVectorVisible", "MassPointsVisible", "DisbalanceHistoryVisible" });
        }

        /// <summary>
        /// Builds path-markup text: a triangular arrowhead at the top of the view's circle and an
        /// arc running back from it. The arc is drawn forward and then back to its start, so the
        /// figure encloses no area. Numbers use the invariant culture so the markup parses in any
        /// locale.
        /// </summary>
        private string GenerateArrowGeometry()
        {
            // Before layout gives a size, an empty path is returned.
            if (ViewSize <= 0d)
            {
                return "";
            }

            // For ViewSize 300: radius = 120, the arrow tip anchor is (120, -30), dx = 120·sin18°
            // ≈ 37.08 and dy = 120·(1 − cos18°) ≈ 5.87.
            double radius = (ViewSize - 2d * OuterMargin) / 2d;
            double centerX = radius;
            double centerY = -OuterMargin;
            double segmentAngle = ArrowSegmentAngle * Math.PI / 180d;
            double dx = radius * Math.Sin(segmentAngle);
            double dy = radius * (1d - Math.Cos(segmentAngle));
            double halfWidth = ArrowWidth / 2d;

            // Clockwise: the tip points right at (centerX + 10, centerY), the base sits at centerX
            // − 10 from centerY − 5 to centerY + 5, and the arc comes in from the left at (centerX
            // − dx, centerY + dy).
            if (IsClockwise)
            {
                return string.Format(
                    CultureInfo.InvariantCulture.NumberFormat,
                    "M{0},{1} L{2},{3} L{4},{5} L{0},{1} M{9},{10} A{8},{8} 0 0 1 {6},{7} A{8},{8} 0 0 0 {9},{10} ",
                    centerX + ArrowWidth, centerY,
                    centerX - ArrowWidth, centerY - halfWidth,
                    centerX - ArrowWidth, centerY + halfWidth,
                    centerX, centerY,
                    radius,
                    centerX - dx, centerY + dy);
            }

            // Anticlockwise mirrors this: the tip points left and the arc ends to the right at
            // (centerX + dx, centerY + dy).
            return string.Format(
                CultureInfo.InvariantCulture.NumberFormat,
                "M{0},{1} L{2},{3} L{4},{5} L{0},{1} M{6},{7} A{8},{8} 0 0 1 {9},{10} A{8},{8} 0 0 0 {6},{7} ",
                centerX - ArrowWidth, centerY,
                centerX + ArrowWidth, centerY - halfWidth,
                centerX + ArrowWidth, centerY + halfWidth,
                centerX, centerY,
                radius,
                centerX + dx, centerY + dy);
        }

        /// <summary>
        /// With no plane, it only zeroes CircleDiameter and RealAngle. DashArray and BalanceMasses
        /// keep their previous values.
        /// </summary>
        public void SetupMeasurementData()
        {
            if (PlaneData == null)
            {
                CircleDiameter = 0d;
                RealAngle = 0d;
                return;
            }

            BalanceMasses = PlaneData.BalanceMasses;
            int sign = IsClockwise ? -1 : 1;
            RealAngle = PlaneData.Angle * sign;

            // For Disbalance 50, ScaleFactor 1 and ViewSize 300: PercentageValue = 0.5, drawSize =
            // 240, CircleDiameter = 120. The cap at 1 keeps the circle within the draw area.
            double percentage = PlaneData.Disbalance / 100d;
            PercentageValue = percentage * ScaleFactor;
            double limitedPercentage = Math.Min(PercentageValue, 1d);
            double drawSize = ViewSize - 2d * OuterMargin;
            CircleDiameter = limitedPercentage * drawSize;

            // Normalises into [0, 360). For example, -90 % 360 is -90, and adding 360 gives 270.
            // Because 720 maps to 0, a full turn shows no dash.
            double angle = PlaneData.Angle % 360d;
            if (angle < 0d)
            {
                angle += 360d;
            }
            // For a 90° angle on a 120 diameter: circumference ≈ 376.99, dash ≈ 94.25 and gap ≈
            // 282.74.
            double fraction = angle / 360d;
            double circumference = CircleDiameter * Math.PI;
            double dashLength = circumference * fraction;
            double gapLength = circumference - dashLength;

            if (IsClockwise)
            {
                // The leading zero-length dash moves the visible part to the end of the stroke, so
                // clockwise the dash covers the last fraction of the perimeter. Anticlockwise, it
                // covers the first fraction.
                DashArray = new DoubleCollection(new List<double> { 0d, gapLength, dashLength });
            }
            else
            {
                DashArray = new DoubleCollection(new List<double> { dashLength, gapLength });
            }

            // History points and masses get the uncapped drawSize and the current direction, so
            // they stay consistent with the circle.
            if (DisbalanceHistory != null)
            {
                for (int i = 0; i < DisbalanceHistory.Count; i++)
                {
                    DisbalanceHistory[i].RecalcProperties(drawSize, IsClockwise);
                }
            }

            if (BalanceMasses != null)
            {
                foreach (BalanceMass mass in BalanceMasses)
                {
                    mass.RecalcProperties(drawSize, IsClockwise);
                }
            }
        }

        #endregion
    }
}
