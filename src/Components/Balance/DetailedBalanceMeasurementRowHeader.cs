namespace Components.Balance
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This is the header for the rows in the DetailedBalanceMeasurement
    /// </summary>
    public class DetailedBalanceMeasurementRowHeader : ContentControl
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        static DetailedBalanceMeasurementRowHeader()
        {
            // Keys the default style to this type, so row captions get their own themed look,
            // separate from the column headers.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailedBalanceMeasurementRowHeader), new FrameworkPropertyMetadata(typeof(DetailedBalanceMeasurementRowHeader)));
        }
    }
}
