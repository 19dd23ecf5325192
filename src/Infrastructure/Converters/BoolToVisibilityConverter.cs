using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Infrastructure.Converters
{
    /// <summary>
    /// Конвертер преобразует значение типа bool в Visibility значения.
    /// Усли ConverterParameter не задан, то истина означает показать, ложь - спрятать.
    /// При параметре "left", истина означает спрятать, ложь - показать.
    /// При параметре "right", истина означает показать, ложь - спрятать.
    /// При параметре "reverse", истина означает спрятать, ложь - показать.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null and "right" map true to Visible. "left" and "reverse" map true to Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value converts to false. A string other than a boolean text throws.
            bool val = System.Convert.ToBoolean(value);

            string param = parameter as string;

            // Any other target type, or an unrecognised parameter, yields null.
            if (targetType == typeof(Visibility))
            {
                if (param == null)
                {
                    return val ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (param == "left")
                {
                    return val ? Visibility.Collapsed : Visibility.Visible;
                }
                else if (param == "right")
                {
                    return val ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (param == "reverse")
                {
                    return val ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            return null;
        }

        /// <summary>
        /// Only one-way bindings can use this converter, because conversion back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
