using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Infrastructure.Interfaces;

namespace Infrastructure.Converters
{
    /// <summary>
    /// Turns a decoder into the list of its decoded items for the results navigator; each entry
    /// keeps the data position that a jump goes to.
    /// </summary>
    public class InterpreterToParsedResultsConverter : IValueConverter
    {
        public class InterpretedResult
        {
            public int Pos { get; set; }
            public string Value { get; set; }

            public override string ToString()
            {
                return Value;
            }
        }

        #region IValueConverter Members

        /// <summary>
        /// Empty items are left out. Anything that is not a decoder gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var interpreter = value as IInterpreter;
            if (interpreter == null)
                return null;
            var results = new List<InterpretedResult>();
            for (int i = 0; i < interpreter.Length; i++)
            {
                if (!interpreter.IsInterpreterDataEmpty(i))
                    results.Add(new InterpretedResult { Pos = interpreter.GetDataIndex(i), Value = interpreter.FormattedItemValue(i) });
            }
            return results;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
