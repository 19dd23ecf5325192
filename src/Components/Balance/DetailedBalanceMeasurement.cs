/*
 * Defines a lookless WPF control that holds sixteen untyped values, named as a four-by-four grid:
 * a header row (label, vibration, angle, value), then a measurement row and two component rows
 * with the same four columns. The static constructor registers each value as a dependency property
 * with a null default and no callbacks. The CLR properties are thin wrappers over GetValue and
 * SetValue. The control computes nothing itself, so what appears on screen depends on what the
 * default style's template binds to these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Components.Balance
{
    /// <summary>
    /// Control to manage unbalance and vibration and angle
    /// </summary>
    public class DetailedBalanceMeasurement : Control
    {
        /// <summary>
        /// Static readonly fields can be assigned only in a field initializer or the static
        /// constructor. The static constructor runs before any instance is created or any static
        /// member is used, so these identifiers are already registered when a wrapper or binding
        /// reaches them.
        /// </summary>
        public static readonly DependencyProperty HeaderLabelProperty;

        public static readonly DependencyProperty HeaderVibrationProperty;

        public static readonly DependencyProperty HeaderAngleProperty;

        /// <summary>
        /// The Header fields name the column titles, and each data row below repeats the pattern
        /// Label, Vibration, Angle, Value. Adding a column therefore takes one field, one wrapper
        /// and one registration for the header and for each row.
        /// </summary>
        public static readonly DependencyProperty HeaderValueProperty;
       
        public static readonly DependencyProperty MeasurementLabelProperty;

        public static readonly DependencyProperty Component1LabelProperty;

        public static readonly DependencyProperty Component2LabelProperty;

        public static readonly DependencyProperty MeasurementVibrationProperty;

        public static readonly DependencyProperty MeasurementAngleProperty;

        public static readonly DependencyProperty MeasurementValueProperty;

        public static readonly DependencyProperty Component1VibrationProperty;

        public static readonly DependencyProperty Component1AngleProperty;

        public static readonly DependencyProperty Component1ValueProperty;

        public static readonly DependencyProperty Component2VibrationProperty;

        public static readonly DependencyProperty Component2AngleProperty;

        public static readonly DependencyProperty Component2ValueProperty;

        /// <summary>
        /// Typed as object, so a cell can hold a string, a number or a UI element. Nothing is
        /// converted or validated here, so formatting numeric readings is up to the template or the
        /// bound source.
        /// </summary>
        public object HeaderLabel
        {
            // Keep these accessors free of extra logic, because XAML and data binding call
            // SetValue and GetValue on the dependency property directly and bypass the wrapper.
            get { return this.GetValue(HeaderLabelProperty); }
            set { this.SetValue(HeaderLabelProperty, value); }
        }

        public object HeaderVibration
        {
            get { return this.GetValue(HeaderVibrationProperty); }
            set { this.SetValue(HeaderVibrationProperty, value); }
        }
        
        public object HeaderAngle
        {
            get { return this.GetValue(HeaderAngleProperty); }
            set { this.SetValue(HeaderAngleProperty, value); }
        }
        
        public object HeaderValue
        {
            get { return this.GetValue(HeaderValueProperty); }
            set { this.SetValue(HeaderValueProperty, value); }
        }

        public object MeasurementLabel
        {
            get { return this.GetValue(MeasurementLabelProperty); }
            set { this.SetValue(MeasurementLabelProperty, value); }
        }

        public object Component1Label
        {
            get { return this.GetValue(Component1LabelProperty); }
            set { this.SetValue(Component1LabelProperty, value); }
        }

        public object Component2Label
        {
            get { return this.GetValue(Component2LabelProperty); }
            set { this.SetValue(Component2LabelProperty, value); }
        }
        
        public object MeasurementVibration
        {
            get { return this.GetValue(MeasurementVibrationProperty); }
            set { this.SetValue(MeasurementVibrationProperty, value); }
        }
        
        public object MeasurementAngle
        {
            get { return this.GetValue(MeasurementAngleProperty); }
            set { this.SetValue(MeasurementAngleProperty, value); }
        }
        
        /// <summary>
        /// Nothing in this class relates a row's Value to its Vibration and Angle. Each is stored
        /// on its own, so a caller must set all three for a row to stay consistent.
        /// </summary>
        public object MeasurementValue
        {
            get { return this.GetValue(MeasurementValueProperty); }
            set { this.SetValue(MeasurementValueProperty, value); }
        }

        public object Component1Vibration
        {
            get { return this.GetValue(Component1VibrationProperty); }
            set { this.SetValue(Component1VibrationProperty, value); }
        }
        
        public object Component1Angle
        {
            get { return this.GetValue(Component1AngleProperty); }
            set { this.SetValue(Component1AngleProperty, value); }
        }
        
        public object Component1Value
        {
            get { return this.GetValue(Component1ValueProperty); }
            set { this.SetValue(Component1ValueProperty, value); }
        }

        public object Component2Vibration
        {
            get { return this.GetValue(Component2VibrationProperty); }
            set { this.SetValue(Component2VibrationProperty, value); }
        }
        
        public object Component2Angle
        {
            get { return this.GetValue(Component2AngleProperty); }
            set { this.SetValue(Component2AngleProperty, value); }
        }
        
        public object Component2Value
        {
            get { return this.GetValue(Component2ValueProperty); }
            set { this.SetValue(Component2ValueProperty, value); }
        }
        
        /// <summary>
        /// Class initializer
        /// </summary>
        static DetailedBalanceMeasurement()
        {
            // The registered name must match the wrapper property name exactly, or XAML attributes
            // and name-based bindings will not find the property. Registering the same name twice
            // for this owner throws, which shows up as a TypeInitializationException the first
            // time the type is used.
            HeaderLabelProperty = DependencyProperty.Register(
                "HeaderLabel",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            HeaderVibrationProperty = DependencyProperty.Register(
                "HeaderVibration",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            HeaderAngleProperty = DependencyProperty.Register(
                "HeaderAngle",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            HeaderValueProperty = DependencyProperty.Register(
                "HeaderValue",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            MeasurementLabelProperty = DependencyProperty.Register(
                "MeasurementLabel",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component1LabelProperty = DependencyProperty.Register(
                "Component1Label",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component2LabelProperty = DependencyProperty.Register(
                "Component2Label",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            MeasurementVibrationProperty = DependencyProperty.Register(
                "MeasurementVibration",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            MeasurementAngleProperty = DependencyProperty.Register(
                "MeasurementAngle",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            MeasurementValueProperty = DependencyProperty.Register(
                "MeasurementValue",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component1VibrationProperty = DependencyProperty.Register(
                "Component1Vibration",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component1AngleProperty = DependencyProperty.Register(
                "Component1Angle",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component1ValueProperty = DependencyProperty.Register(
                "Component1Value",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component2VibrationProperty = DependencyProperty.Register(
                "Component2Vibration",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component2AngleProperty = DependencyProperty.Register(
                "Component2Angle",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            Component2ValueProperty = DependencyProperty.Register(
                "Component2Value",
                typeof(object),
                typeof(DetailedBalanceMeasurement),
                new UIPropertyMetadata(null));

            // Overriding the default style key makes WPF look up this control's style by its own
            // type in the theme resources instead of using the Control base style. Without a
            // matching style the control has no template and renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailedBalanceMeasurement),
                new FrameworkPropertyMetadata(typeof(DetailedBalanceMeasurement)));
        }
     }
}
