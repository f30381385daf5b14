/*
 * Builds the queries-by-isolation-level report. Each snapshot update is merged into one
 * IsolationLevelQuery per isolation level, and the whole set can be exported as XML or JSON.
 * CurrentIsolationLevel holds the selected group and moves the IsSelected flag between groups.
 * Both exports list only statements that pass the filter service, and they number queries in the
 * order they are first written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	[Serializable]
	public class QueriesByIsolationLevel : Report<IEnumerable<IsolationLevelQueriesSnapshot>>
	{
		/// <summary>
		/// Not serialized, so after deserialization it is null and the getter picks the first group
		/// again.
		/// </summary>
		[NonSerialized] 
		private IsolationLevelQuery currentIsolationLevel;

		public QueriesByIsolationLevel(
			Func<IEnumerable<IsolationLevelQueriesSnapshot>> getSnapshot,
			FilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
			DisplayName = "Queries by Isolation Level";
			StatementsByIsolationLevel = new List<IsolationLevelQuery>();
		}

		public List<IsolationLevelQuery> StatementsByIsolationLevel { get; private set; }

		public IsolationLevelQuery CurrentIsolationLevel
		{
			get
			{
				// Lazily selects the first group when none is chosen; with no groups it stays null
				// and null is returned.
				if (currentIsolationLevel == null)
				{
					currentIsolationLevel = StatementsByIsolationLevel.FirstOrDefault();
					if (currentIsolationLevel != null)
						currentIsolationLevel.IsSelected = true;
				}
				return currentIsolationLevel;
			}
			set
			{
				// Null is ignored, so a selection can only be cleared through Clear.
				if (value == null)
					return;
				if (currentIsolationLevel == value) 
					return;

				if (currentIsolationLevel != null)
					currentIsolationLevel.IsSelected = false;
				currentIsolationLevel = value;
				if (currentIsolationLevel != null)
					currentIsolationLevel.IsSelected = true;
			}
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		protected override void Update(IEnumerable<IsolationLevelQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// Groups are keyed by isolation level text; a new level gets a group built from
				// the snapshot, and a known one merges it.
				var query = StatementsByIsolationLevel.Where(shot => shot.IsolationLevel == snapshot.IsolationLevel).FirstOrDefault();
				if (query == null)
				{
					StatementsByIsolationLevel.Add(IsolationLevelQuery.CreateFrom(snapshot, filterService, trackingService));
				}
				else
				{
					query.UpdateFrom(snapshot);
				}
			}
		}

		public override void Clear()
		{
			// Each group's lists are emptied before the group list itself, and the selection is
			// reset so the getter picks again.
			foreach (var query in StatementsByIsolationLevel)
			{
				query.Clear();
			}
			StatementsByIsolationLevel.Clear();
			currentIsolationLevel = null;
		}

		public override XElement ExportReport()
		{
			var queryCount = 0;
			var indexes = new Dictionary<QueryAggregation, int>();
			// Gives each aggregation a number the first time it is seen, counting from 0 across
			// all groups, and returns the same number if it is seen again; with two groups of two
			// distinct queries the ids run 0, 1, 2, 3.
			Func<QueryAggregation, int> getId = queryAgg =>
			{
				int index;
				if (indexes.TryGetValue(queryAgg, out index))
				{
					return index;
				}
				return indexes[queryAgg] = queryCount++;
			};
            return new XElement(Namespace + "queries-by-isolation-level",
                 from x in StatementsByIsolationLevel
                 select new XElement(Namespace + "isolation-level", 
                    new XAttribute("isolation-level", x.IsolationLevel),
                    new XAttribute("statement-count", x.Statements.Count), 
                    from q in x.Statements select new XElement(Namespace + "query", 
                        new XAttribute("query-id", getId(q)), 
                        q.Duration.ToXml(), 
                        q.AverageDuration.ToXml("average-duration"), 
                        new XElement(Namespace + "count", q.Count), 
                        new XAttribute("is-cached", q.IsCached), 
                        new XAttribute("is-ddl", q.IsDDL),
                        new XElement(Namespace + "short-sql", q.ShortSql), 
                        new XElement(Namespace + "formatted-sql", q.FormattedSql))));
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			var queryCount = 0;
			var indexes = new Dictionary<QueryAggregation, int>();
			// Same numbering as the XML export, kept per call so ids start at 0 in each export.
			Func<QueryAggregation, int> getId = queryAgg =>
			{
				int index;
				if (indexes.TryGetValue(queryAgg, out index))
				{
					return index;
				}
				return indexes[queryAgg] = queryCount++;
			};
			
			 // Produces one object per group holding its level, its filtered statement count and
			 // an array of its queries.
			 return new JArray(from x in StatementsByIsolationLevel
                select new JObject(
                    new JProperty("isolationLevel", x.IsolationLevel),
                    new JProperty("statementCount", x.Statements.Count),
                    new JProperty("queries", new JArray(from q in x.Statements select new JObject(
                        new JProperty("queryId",getId(q)),
                        new JProperty("averageDuration", q.AverageDuration),
                        new JProperty("count", q.Count),
                        new JProperty("isCached",q.IsCached),
                        new JProperty("isDdl", q.IsDDL),
                        new JProperty("shortSql", q.ShortSql),
                        new JProperty("formattedSql", q.FormattedSql)
                    )))
           ));
		}

		public override string JsonReportName
		{
			get { return "queriesByIsolationLevel"; }
		}
	}
}
