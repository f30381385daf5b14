/*
 * Formats statistic values for display. A non-string collection becomes its item count, a TimeSpan
 * becomes a short duration with two significant digits, and anything else passes through
 * unchanged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class StatisticsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumerable = value as IEnumerable;
            // Strings are enumerable as characters, so they are excluded here; otherwise a name
            // would show as a character count.
            if (enumerable != null && !(value is string))
                return enumerable.Cast<object>().Count() + " items";
            var timeSpan = value as TimeSpan?;
            if (timeSpan != null)
                return ToHumanTimeString(timeSpan.GetValueOrDefault(), 2);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses the first unit whose total stays below its next threshold. For example, 1234 ms is
        /// not under 1000 ms but is 1.234 seconds, which G2 rounds to "1.2 sec". Parsing the G text
        /// and printing it again turns exponent forms back into plain digits: 999.5 ms at G2
        /// formats as "1E+03" and ends as "1000 ms".
        /// </summary>
        private static string ToHumanTimeString(TimeSpan span, int significantDigits = 3)
        {
            var format = "G" + significantDigits;
            if (span.TotalMilliseconds < 1000)
                return double.Parse(span.TotalMilliseconds.ToString(format)).ToString() + " ms";
            if (span.TotalSeconds < 60)
                return double.Parse(span.TotalSeconds.ToString(format)).ToString() + " sec";
            if (span.TotalMinutes < 60)
                return double.Parse(span.TotalMinutes.ToString(format)).ToString() + " min";
            if (span.TotalHours < 24)
                return double.Parse(span.TotalHours.ToString(format)).ToString() + " hours";
            return double.Parse(span.TotalDays.ToString(format)).ToString() + " days";
        }
    }
}
