/*
 * Wraps a query duration and renders its database time and total time as text, either in a short
 * one-line form or in a labelled multi-line form.
 */
using System.Text;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class QueryDurationModel
    {
        public QueryDuration Duration { get; set; }

        public QueryDurationModel(QueryDuration duration)
        {
            Duration = duration;
        }

        public bool HasValue
        {
            // Reads Duration.Value, not the InDatabase and InNHibernate parts that the two
            // descriptions use.
            get { return Duration.Value.HasValue; }
        }

        public string ShortDescription
        {
            get
            {
                var sb = new StringBuilder();
                if (Duration.InDatabase.HasValue)
                {
                    sb.Append(Duration.InDatabase).Append(" ms");
                }
                // Example: database 12 and total 15 give "12 ms / 15 ms"; with only one part the
                // separator is left out; with neither part the result is an empty string.
                if (Duration.InNHibernate.HasValue)
                {
                    if (Duration.InDatabase.HasValue)
                        sb.Append(" / ");
                    sb.Append(Duration.InNHibernate).Append(" ms");
                }
                return sb.ToString();
            }
        }

        public string LongDescription
        {
            get
            {
                var sb = new StringBuilder()
                    .AppendLine("Query duration:");
                if (Duration.InDatabase.HasValue)
                {
                    sb.Append("  - Database only: ").Append(Duration.InDatabase).Append(" ms")
                        .AppendLine();
                }
                if (Duration.InNHibernate.HasValue)
                {
                    sb.Append("  - Total: ").Append(Duration.InNHibernate).Append(" ms")
                        .AppendLine();
                }
                // Drops the line break added by the last AppendLine, taken to be two characters as
                // on Windows. With neither part set, only the heading is left and the result is
                // "Query duration:".
                return sb.Remove(sb.Length - 2, 2).ToString();
            }
        }
    }
}
