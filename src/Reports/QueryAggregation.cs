/*
 * Holds one aggregated SQL statement for the reports. CreateFrom copies the SQL text, count,
 * average duration and option flags from a QueryAggregationSnapshot. UpdateFrom later refreshes
 * only the count, average duration and related sessions, so the text and flags stay as first
 * created. Count, AverageDuration and RelatedSessions raise change notifications for bound views.
 */
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Reports
{
    public class QueryAggregation : SelectionBase, IFilterableStatementSnapshot
    {
        private int count;
        private double? averageDuration;
        /// <summary>
        /// Starts as an empty list so the count comparison in the RelatedSessions setter works
        /// before any update. CreateFrom leaves it empty until the first UpdateFrom.
        /// </summary>
        private IEnumerable<RelatedSessionSpecification> relatedSessions = new List<RelatedSessionSpecification>();

        public int Count
        {
            get { return count; }
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                count = value;
                NotifyOfPropertyChange(() => Count);
            }
        }

        public double? AverageDuration
        {
            get { return averageDuration; }
            set
            {
                averageDuration = value;
                NotifyOfPropertyChange(() => AverageDuration);
            }
        }

        public string RawSql { get; set; }

        public QueryDuration Duration
        {
            get
            {
                // A new object is built on each read. Both parts take the average truncated toward
                // zero, so 12.7 gives 12 in each, and a null average gives nulls.
                return new QueryDuration()
                {
                    InDatabase = (int?)averageDuration,
                    InNHibernate = (int?) averageDuration
                };
            }
        }

        public bool IsCached { get; set; }
        public bool IsDDL { get; set; }
        public bool IsTransaction { get; set; }


        public int SessionStatementCount
        {
            get { return -1; /*session statement count not making sense in this case*/ }
        }

        public string ShortSql { get; set; }
        public string FormattedSql { get; set; }

        public IEnumerable<RelatedSessionSpecification> RelatedSessions
        {
            get { return relatedSessions; }
            set
            {
                // Only element counts are compared, so a sequence with as many elements as the
                // current one is ignored and raises no notification. Both sequences are enumerated
                // on every assignment, and a null value throws from Count().
                if (relatedSessions.Count() == value.Count())
                    return;

                relatedSessions = value;
                NotifyOfPropertyChange(() => RelatedSessions);

            }
        }

        public void UpdateFrom(QueryAggregationSnapshot statement)
        {
            Count = statement.Count;
            AverageDuration = statement.AverageDuration;
            RelatedSessions = statement.RelatedSessions;
        }

        public static QueryAggregation CreateFrom(QueryAggregationSnapshot statement)
        {
            // IsTransaction is true when either the explicit or the implicit transaction flag is
            // set. RelatedSessions is not copied here.
            return new QueryAggregation
                       {
                           AverageDuration = statement.AverageDuration,
                           Count = statement.Count,
                           FormattedSql = statement.FormattedSql,
                           RawSql = statement.RawSql,
                           ShortSql = statement.ShortSql,
                           IsCached = statement.Options.HasFlag(SqlStatementOptions.FromSecondLevelCache),
                           IsDDL = statement.Options.HasFlag(SqlStatementOptions.IsDDL),
                           IsTransaction = statement.Options.HasFlag(SqlStatementOptions.ExplictTransaction) || statement.Options.HasFlag(SqlStatementOptions.ImplicitTransaction)
                       };
        }
    }
}
