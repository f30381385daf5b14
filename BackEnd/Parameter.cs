/*
 * A statement parameter as the appender reported it, and its value converted back to the
 * parameter's type for running the statement again. It lives in the enclosing namespace because
 * the statement screens import Caliburn.Micro, whose Parameter would otherwise clash with it.
 */
using System;
using System.Data;
using System.Globalization;

namespace HibernatingRhinos.Profiler
{
	[Serializable]
	public class Parameter
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public string Type { get; set; }

		public object GetParameterValue()
		{
			DbType dbType;
			// Null or the literal text NULL becomes DBNull.
			if (Value == null || Value == "NULL")
				return DBNull.Value;
			// A type that is not a DbType name (case ignored) returns the raw value, quotes kept.
			if (Enum.TryParse(Type, true, out dbType) == false)
				return Value;
			// Surrounding single quotes are removed, so "'abc'" becomes "abc".
			var value = Value.Trim('\'');
			switch (dbType)
			{
				case DbType.Boolean:
					// "1" is true and "0" is false; other text goes to bool.Parse, so "True" works
					// and "yes" throws.
					return value == "1" || (value != "0" && bool.Parse(value));
				case DbType.Byte:
				case DbType.SByte:
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
				case DbType.UInt16:
				case DbType.UInt32:
				case DbType.UInt64:
					// Each integer type converts through DbTypeToClr with the invariant culture.
					return Convert.ChangeType(value, DbTypeToClr(dbType), CultureInfo.InvariantCulture);
				case DbType.Decimal:
				case DbType.Currency:
				case DbType.VarNumeric:
					return decimal.Parse(value, CultureInfo.InvariantCulture);
				case DbType.Double:
					return double.Parse(value, CultureInfo.InvariantCulture);
				case DbType.Single:
					return float.Parse(value, CultureInfo.InvariantCulture);
				case DbType.Date:
				case DbType.DateTime:
				case DbType.DateTime2:
					return DateTime.Parse(value, CultureInfo.InvariantCulture);
				case DbType.DateTimeOffset:
					return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
				case DbType.Time:
					return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
				case DbType.Guid:
					return new Guid(value);
				default:
					// Any other known type returns the unquoted text.
					return value;
			}
		}

		private static Type DbTypeToClr(DbType dbType)
		{
			switch (dbType)
			{
				case DbType.Byte: return typeof(byte);
				case DbType.SByte: return typeof(sbyte);
				case DbType.Int16: return typeof(short);
				case DbType.Int32: return typeof(int);
				case DbType.UInt16: return typeof(ushort);
				case DbType.UInt32: return typeof(uint);
				case DbType.UInt64: return typeof(ulong);
				// Int64 falls through to this default.
				default: return typeof(long);
			}
		}
	}
}
