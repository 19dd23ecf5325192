/*
 * Halves a numeric value for a one-way WPF binding and ignores the target type, parameter and
 * culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Infrastructure.Converters
{
    public class DoubleHalfConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// For example, 10 becomes 5. Binding back is not supported and throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = System.Convert.ToDouble(value);
            return number / 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
