namespace Components.Balance
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This is the header for the columns in the DetailedBalanceMeasurement
    /// </summary>
    public class DetailedBalanceMeasurementColumnHeader : ContentControl
    {
        /// <summary>
        /// Instantiates the class
        /// </summary>
        static DetailedBalanceMeasurementColumnHeader()
        {
            // Keys the default style to this type, so a themed style targeting
            // DetailedBalanceMeasurementColumnHeader supplies its look instead of the plain
            // ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DetailedBalanceMeasurementColumnHeader), new FrameworkPropertyMetadata(typeof(DetailedBalanceMeasurementColumnHeader)));
        }
    }
}
