/*
 * Holds one aggregated SQL statement for a per-URL report. CreateFrom copies a
 * QueryAggregationSnapshot's counts, timing, SQL text and option flags into a new object, and
 * UpdateFrom later refreshes only the values that change as more executions arrive. Implementing
 * IFilterableStatementSnapshot lets the same statement filter used elsewhere test it.
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	public class QueryAggregation : SelectionBase, IFilterableStatementSnapshot
	{
		public int Count { get; set; }
        
        public double? AverageDuration { get; set; }

		public string RawSql { get; set; }

		/// <summary>
		/// Both durations report the average cast to int?, so an average of 12.7 becomes 12 and a
		/// null average stays null.
		/// </summary>
		public QueryDuration Duration
		{
			get
			{
				return new QueryDuration
				{
                    InDatabase = (int?)AverageDuration,
                    InNHibernate = (int?)AverageDuration
				};
			}
		}

		public bool IsCached { get; set; }

        public bool IsDDL { get; set; }

        public bool IsTransaction { get; set; } 

		/// <summary>
		/// Fixed at -1 for every aggregation.
		/// </summary>
		public int SessionStatementCount
		{
		    get { return -1; }
		}

		public string ShortSql { get; set; }

		public string FormattedSql { get; set; }

		public IList<RelatedSessionSpecification> RelatedSessions { get; set; }

		/// <summary>
		/// SQL text and the cached, DDL and transaction flags keep their values from creation; only
		/// the count, the average and the related sessions are refreshed.
		/// </summary>
		public void UpdateFrom(QueryAggregationSnapshot statement)
		{
			Count = statement.Count;
			AverageDuration = statement.AverageDuration;
			RelatedSessions = statement.RelatedSessions;
		}

		/// <summary>
		/// IsTransaction is true when the options carry either the commit flag or the rollback
		/// flag.
		/// </summary>
		public static QueryAggregation CreateFrom(QueryAggregationSnapshot statement)
		{
			return new QueryAggregation
			{
				AverageDuration = statement.AverageDuration,
				Count = statement.Count,
				FormattedSql = statement.FormattedSql,
                RawSql = statement.RawSql,
				ShortSql = statement.ShortSql,
				IsCached = statement.Options.HasFlag(SqlStatementOptions.FromCache),
				IsDDL = statement.Options.HasFlag(SqlStatementOptions.IsDDL),
                IsTransaction = statement.Options.HasFlag(SqlStatementOptions.IsTransactionCommit) || statement.Options.HasFlag(SqlStatementOptions.IsTransactionRollback),
				RelatedSessions = statement.RelatedSessions
			};
		}
	}
}
