/*
 * One-way binding converter that shows an enum's ToString text reshaped by the
 * MakeStatementFromPascalCase extension. ConvertBack is not implemented.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using HibernatingRhinos.Profiler.BackEnd.Extensions;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class EnumToEnglishConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives null, so nothing is displayed, rather than throwing on ToString.
            if (value == null) return null;
            return value.ToString().MakeStatementFromPascalCase();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
