namespace Components.Balance
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This is an assembly of a value and angle set
    /// </summary>
    public class DetailedBalanceMeasurementCell : ContentControl
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        static DetailedBalanceMeasurementCell()
        {
            // Keys the default style to this type, so each cell's content is laid out by the style
            // targeting this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailedBalanceMeasurementCell), new FrameworkPropertyMetadata(typeof(DetailedBalanceMeasurementCell)));
        }
    }
}
