/*
 * Converts between a stored fraction and the percentage shown through a WPF binding, in both
 * directions, ignoring the parameter and culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Infrastructure.Converters
{
    public class PercentageToDoubleConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Multiplies by 100, so 0.25 becomes 25. Null converts to 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string is parsed with the thread's current culture rather than the culture
            // argument, and text that is not a number throws.
            var percentage = System.Convert.ToDouble(value);
            return percentage * 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inverse of Convert: 25 becomes 0.25.
            var percentage = System.Convert.ToDouble(value);
            // Floating-point rounding means a round trip through both methods may not return
            // exactly the starting double.
            return percentage / 100;
        }

        #endregion
    }
}
