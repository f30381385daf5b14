/*
 * Binding converter that formats an int array of row counts as text. Convert hands the value to
 * the public static Write, which can also be called without a binding.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace HibernatingRhinos.Profiler.Client.Converters
{
	/// <summary>
	/// Shows a statement's row counts, one per result set: [3, 12] gives "3, 12"; no count gives "?".
	/// </summary>
	public class CountOfRowsConverter : IValueConverter
	{
		public static string Write(int[] countOfRows)
		{
			// A null or empty array shows "?". So does any value that is not an int array, because
			// the as-cast in Convert gives null.
			if (countOfRows == null || countOfRows.Length == 0)
				return "?";
			// Numbers use the current culture, not the culture the binding passes to Convert.
			return string.Join(", ", countOfRows.Select(x => x.ToString(CultureInfo.CurrentCulture)));
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Write(value as int[]);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
