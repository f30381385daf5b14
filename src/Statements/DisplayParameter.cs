/*
 * Holds one query parameter for display: its name, value text, type and column, plus the raw
 * value, which is exposed as a DataTable when it is one.
 */
using System.Data;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class DisplayParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string Column { get; set; }

        public object ParameterValue { get; set; }
        

        public DataTable DataTable
        {
            get { return ParameterValue as DataTable; }
        }

        public bool IsStructuredParameter 
        { 
            // Decided by the value text alone, not by the type of ParameterValue, so it is
            // independent of whether DataTable returns null.
            get { return Value == "Structured"; }
        }
    }
}
