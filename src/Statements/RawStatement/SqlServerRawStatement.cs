/*
 * Builds a runnable SQL Server script by placing a T-SQL declare-and-set line for each display
 * parameter ahead of the statement text. The whole script is assembled once in the constructor,
 * and GetRawSQLWithParams only returns it. GetSqlDbType maps the parameter's type name to a T-SQL
 * type, and getParamSize pulls the length for the character types.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;

namespace HibernatingRhinos.Profiler.Client.Statements.RawStatement
{
    public class SqlServerRawStatement : IRawStatement
    {
        private readonly string _rawSQLStatementWithParams;

        public SqlServerRawStatement(string rawSQL, List<DisplayParameter> parameters)
        {
            StringBuilder declareParameters = new StringBuilder();
            foreach (DisplayParameter parameter in parameters)
            {
                // Each parameter becomes one line. For example, Name "@p0", Type "Int32" and Value
                // "5" produce "declare @p0 int set @p0 = 5". The value is appended verbatim, just
                // as its display text reads.
                declareParameters.Append("declare " + parameter.Name + " " + GetSqlDbType(parameter.Type, parameter.Value) + " set " +
                                         parameter.Name + " = " + parameter.Value + " \r\n");
            }
            // The declarations come first, then a line break, then the SQL. With no parameters,
            // the result is a line break followed by the SQL.
            _rawSQLStatementWithParams = string.Format("{0}\r\n{1}", declareParameters, rawSQL);
        }

        public string GetRawSQLWithParams()
        {
            return _rawSQLStatementWithParams;
        }

        /// <summary>
        /// Matches by prefix in a fixed order. Longer names must be tested before their shorter
        /// prefixes, such as AnsiStringFixedLength before AnsiString, StringFixedLength before
        /// String, and DateTimeOffset and DateTime2 before DateTime. Reordering these checks would
        /// give the wrong type.
        /// </summary>
        private string GetSqlDbType(string paramType, string value)
        {
            if (paramType.StartsWith("AnsiStringFixedLength"))
            {
                // A length such as "AnsiStringFixedLength(10)" becomes "char(10)".
                return "char(" + getParamSize(paramType) + ")";
            }
            if (paramType.StartsWith("StringFixedLength"))
            {
                return "nchar(" + getParamSize(paramType) + ")";
            }
            if (paramType.StartsWith("AnsiString"))
            {
                return "varchar(" + getParamSize(paramType) + ")";
            }
            if (paramType.StartsWith("String") )
            {
                return "nvarchar(" + getParamSize(paramType) + ")";
            }
            if (paramType.StartsWith("Byte"))
            {
                return "tinyint";
            }
            if (paramType.StartsWith("Int16"))
            {
                return "smallint";
            }
            if (paramType.StartsWith("Int32"))
            {
                return "int";
            }
            if (paramType.StartsWith("Int64"))
            {
                return "bigint";
            }
            if (paramType.StartsWith("Binary"))
            {
                return "binary";
            }
            if (paramType.StartsWith("Boolean"))
            {
                return "bit";
            }
            if (paramType.StartsWith("DateTimeOffset"))
            {
                return "datetimeoffset";
            }
            if (paramType.StartsWith("DateTime2"))
            {
                return "datetime2";
            }
            if (paramType.StartsWith("DateTime"))
            {
                return "datetime";
            }
            if (paramType.StartsWith("Time"))
            {
                return "time";
            }
            if (paramType.StartsWith("Decimal"))
            {
                decimal number;
                // The precision and scale come from the value itself. For example, "12.50" gives
                // SqlDecimal precision 4 and scale 2, so the result is "decimal(4,2)". A value
                // that does not parse under the invariant culture gives plain "decimal".
                return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number)
                    ? "decimal(" + new SqlDecimal(number).Precision + "," + new SqlDecimal(number).Scale + ")" : "decimal";
            }
            if (paramType.StartsWith("Single"))
            {
                return "real";
            }
            if (paramType.StartsWith("Double"))
            {
                return "float";
            }
            if (paramType.StartsWith("Object"))
            {
                return "sql_variant";
            }
            if (paramType.StartsWith("Guid"))
            {
                return "uniqueidentifier";
            }
            if (paramType.StartsWith("Xml"))
            {
                return "xml";
            }

            // Any type name that matches none of the prefixes above falls back to this.
            return "NVarChar";
        }

        /// <summary>
        /// Returns the text between the first "(" and the first ":", or up to ")" when there is no
        /// colon. For example, "String(50)" has start 7 and end 9, which yields "50". It returns an
        /// empty string when neither ":" nor ")" occurs.
        /// </summary>
        private string getParamSize(string paramType)
        {
            var startIndex = paramType.IndexOf("(") + 1;
            var endIndex = paramType.IndexOf(":");
            if (endIndex == -1)
                endIndex = paramType.IndexOf(")");
            if (startIndex != -1 && endIndex != -1)
            {
                return paramType.Substring(startIndex, endIndex - startIndex);
            }
            return "";
        }
    }
}
