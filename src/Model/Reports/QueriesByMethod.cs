/*
 * Keeps a per-method list of query aggregations and tracks one selected method. Update merges each
 * incoming snapshot into the list by method full name. It adds a MethodQuery for a name not seen
 * before and refreshes the existing entry otherwise. Clear empties the list and forgets the
 * selection, so the getter picks the first entry again. The XML and JSON exports walk the same
 * list and number each distinct query aggregation in first-seen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using Newtonsoft.Json.Linq;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	[Serializable]
	public class QueriesByMethod : Report<IEnumerable<MethodQueriesSnapshot>>
	{
		public List<MethodQuery> StatementsByMethod { get; private set; }

		/// <summary>
		/// Not serialized, so after deserialization it starts null and the getter falls back to the
		/// first method.
		/// </summary>
		[NonSerialized]
		private MethodQuery currentMethod;

		public MethodQuery CurrentMethod
		{
			get
			{
				// Lazily selects the first method when none is chosen, and stays null while the
				// list is empty.
				if (currentMethod == null)
				{
                    currentMethod = StatementsByMethod.FirstOrDefault();
					if (currentMethod != null)
						currentMethod.IsSelected = true;
				}
				return currentMethod;
			}
            set
			{
                // A null assignment is ignored, so the selection can only be reset through Clear.
                if (value == null)
                    return;

				if (currentMethod == value)
					return;

				// Clears the flag on the old method so that only one entry is marked selected.
				if (currentMethod != null)
					currentMethod.IsSelected = false;
				currentMethod = value;
				if (currentMethod != null)
					currentMethod.IsSelected = true;
			}
		}

		public QueriesByMethod(Func<IEnumerable<MethodQueriesSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
            DisplayName = "Queries By Method";
			StatementsByMethod = new List<MethodQuery>();
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		protected override void Update(IEnumerable<MethodQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// Matching is by FullName with a linear scan per snapshot; a snapshot for a known
				// method updates that entry in place rather than adding a duplicate.
				var methodQuery = StatementsByMethod.Where(x => x.FullName == snapshot.FullName)
					.FirstOrDefault();
				if (methodQuery == null)
				{
					StatementsByMethod.Add(MethodQuery.CreateFrom(
                        snapshot, 
                        this.filterService, 
                        this.trackingService)
					);
				}
				else
				{
					methodQuery.UpdateFrom(snapshot);
				}
			}
		}

		public override void Clear()
		{
			foreach (var methodQuery in StatementsByMethod)
			{
			    methodQuery.Clear();
			}

			StatementsByMethod.Clear();
			// Reset after the list is emptied so the getter does not return a method that is no
			// longer in the list.
			currentMethod = null;
		}

		public override XElement ExportReport()
		{
			var queryToIndex = new Dictionary<QueryAggregation, int>();
			var queryCount = 0;

			// Assigns ids 0, 1, 2 in order of first sight, so an aggregation that appears under
			// two methods gets the same id both times; for example, the sequence A, B, A yields 0,
			// 1, 0.
			int GetId(QueryAggregation queryAgg)
			{
				if (queryToIndex.TryGetValue(queryAgg, out var id))
					return id;

				return queryToIndex[queryAgg] = queryCount++;
			}

			return new XElement(
				Namespace + "queries-by-method",
				from x in StatementsByMethod 
				select new XElement(Namespace + "method",
					new XAttribute("full-name", x.FullName),
					new XAttribute("statement-count", x.Statements.Count),
					from q in x.Statements
					select new XElement(Namespace + "query",
					    new XAttribute("query-id", GetId(q)),
						q.Duration.ToXml(),
						q.AverageDuration.ToXml("average-duration"),
						new XElement(Namespace + "count", q.Count),
						new XAttribute("is-cached", q.IsCached),
						new XAttribute("is-ddl", q.IsDDL),
						new XElement(Namespace + "short-sql", q.ShortSql),
						new XElement(Namespace + "formatted-sql", q.FormattedSql)
						)
					)
				);
		} 

		public override string JsonReportName
		{
			get { return "queriesByMethod"; }
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			var queryToIndex = new Dictionary<QueryAggregation, int>();
			var queryCount = 0;

			// Uses the same id scheme as the XML export with its own counter, so for the same list
			// both exports number queries alike.
			int GetId(QueryAggregation queryAgg)
			{
				if (queryToIndex.TryGetValue(queryAgg, out var id))
					return id;

				return queryToIndex[queryAgg] = queryCount++;
			}

			return new JArray(
				from x in StatementsByMethod 
				select new JObject(
					new JProperty("fullName", x.FullName),
					new JProperty("statementCount", x.Statements.Count),
					new JProperty("queries", new JArray(
						from q in x.Statements
						select new JObject(
							new JProperty("queryId", GetId(q)),
				            new JProperty("averageDuration", q.AverageDuration),
							new JProperty("count", q.Count),
							new JProperty("isCached", q.IsCached),
							new JProperty("isDdl", q.IsDDL),
							new JProperty("shortSql", q.ShortSql),
							new JProperty("formattedSql", q.FormattedSql)
						)
					))
				)
			);
		}
	}
}
