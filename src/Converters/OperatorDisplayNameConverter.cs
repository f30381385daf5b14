/*
 * Turns an expression operator into display wording. Only greater-than and less-than have wording,
 * other operators pass through unchanged, and converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Data;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.Client.Converters
{
    public class OperatorDisplayNameConverter : IValueConverter
    {
        private static readonly Dictionary<ExpressionType, string> Lookup = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.GreaterThan, "greater than" },
            { ExpressionType.LessThan, "less than" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            var theValue = (ExpressionType)value;
            // An unmapped operator comes back as the original boxed enum value, not a string; for
            // example ExpressionType.Equal is returned unchanged.
            return Lookup.ContainsKey(theValue) ? Lookup[theValue] : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
