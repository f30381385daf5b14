/*
 * Picks one of two texts from a converter parameter written as "falseText|trueText": the part
 * after the bar for true, the part before it for false, and null for a null value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class BooleanToFormattedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            var boolValue = (bool)value;
            var strParams = ((string)parameter).Split('|');
            return (boolValue) ? strParams[1] : strParams[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the value equals the text after the bar; the false text or
            // any other value gives false.
            return Equals(value, ((string)parameter).Split('|')[1]);
        }
    }
}
