/*
 * Holds a PostgreSQL statement's SQL text, and GetRawSQLWithParams returns that text exactly as
 * given, without adding any parameter declarations in front of it.
 */
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.Client.Statements.RawStatement
{
    public class NpgsqlRawStatement : IRawStatement
    {
        private string _rawSQLStatementWithParams;

        public NpgsqlRawStatement(string rawSQL, List<DisplayParameter> parameters)
        {
            this._rawSQLStatementWithParams = rawSQL;
        }

        public string GetRawSQLWithParams()
        {
            return _rawSQLStatementWithParams;
        }
    }
}
