/*
 * Holds an Oracle statement's SQL text in a readonly field, and GetRawSQLWithParams returns that
 * text exactly as given, with no parameter declarations added.
 */
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.Client.Statements.RawStatement
{
    public class OracleRawStatement : IRawStatement
    {
        private readonly string _rawSQLStatementWithParams;

        public OracleRawStatement(string rawSQL, List<DisplayParameter> parameters)
        {
            
            _rawSQLStatementWithParams = rawSQL;
        }

        public string GetRawSQLWithParams()
        {
            return _rawSQLStatementWithParams;
        }


    }
}
