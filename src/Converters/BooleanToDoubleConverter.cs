/*
 * Converts a nullable boolean to a double and back. True gives 1.0, while false or null gives 0.0;
 * going back, any nonzero double gives true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class BooleanToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast accepts only a boxed bool or null, and any other value type throws
            // InvalidCastException.
            var nullableBool = (bool?)value;
            if (nullableBool.HasValue) return nullableBool.Value ? 1.0 : 0.0;
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nullableDouble = (double?)value;
            if (nullableDouble.HasValue) return nullableDouble.Value != 0.0;
            return false;
        }
    }
}
