/*
 * Builds a report of query aggregations grouped by URL. Each polled batch of URL snapshots is
 * merged so there is one UrlQuery per distinct Url. Update creates a UrlQuery for a URL not seen
 * before and otherwise passes the snapshot to the existing entry. CurrentUrl lazily picks the
 * first entry and keeps the IsSelected flags in step. The XML and JSON exports walk the same list
 * and each entry's Statements.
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
	public class QueriesByUrl : Report<IEnumerable<UrlQueriesSnapshot>>
	{
		public QueriesByUrl(Func<IEnumerable<UrlQueriesSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
			DisplayName = "Queries By Url";
			StatementsByUrl = new List<UrlQuery>();
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		public List<UrlQuery> StatementsByUrl { get; private set; }

		[NonSerialized]
		private UrlQuery currentUrl;
		public UrlQuery CurrentUrl
		{
			get
			{
				if (currentUrl == null)
				{
					// Assigning through the setter makes the first entry flagged as IsSelected.
					// With an empty list, the value stays null and this check runs again on the
					// next read.
					CurrentUrl = StatementsByUrl.FirstOrDefault();
				}
				return currentUrl;
			}
			set
			{
				if (value== null)return;
				// Reassigning the entry that is already current changes no flags.
				if (value == currentUrl)
					return;
				if (currentUrl != null)
					currentUrl.IsSelected = false;
				
				currentUrl = value;

				if(currentUrl != null)
					currentUrl.IsSelected = true;
			}
		}

		protected override void Update(IEnumerable<UrlQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// URLs are compared by exact string equality, and the first match is updated.
				var urlQuery = StatementsByUrl.Where(shot => shot.Url == snapshot.Url).FirstOrDefault();
				if (urlQuery == null)
				{
					StatementsByUrl.Add(UrlQuery.CreateFrom(snapshot, filterService, trackingService));
				}
				else
				{
					urlQuery.UpdateFrom(snapshot);
				}
			}
		}

		public override void Clear()
		{
			foreach (var item in StatementsByUrl)
			{
				item.Clear();
			}
			StatementsByUrl.Clear();
			// Resetting the selection makes the next read of CurrentUrl pick from whatever the
			// list holds then.
			currentUrl = null;
		}

		public override XElement ExportReport()
		{
			// The root carries url-count. Each url element carries statement-count and holds one
			// query element per statement, with total and average duration, count, cached and DDL
			// flags, and both short and formatted SQL.
			return new XElement(Namespace + "queries-by-url",
				new XAttribute("url-count", StatementsByUrl.Count),
				StatementsByUrl.Select
					(x => new XElement(Namespace + "url",
								new XAttribute("url", x.Url),
								new XAttribute("statement-count", x.Statements.Count),
				                x.Statements.Select(q => new XElement(Namespace + "query",
				                                     	q.Duration.ToXml(),
				                                     	q.AverageDuration.ToXml("average-duration"),
				                                     	new XElement(Namespace + "count", q.Count),
				                                     	new XAttribute("is-cached", q.IsCached),
				                                     	new XAttribute("is-ddl", q.IsDDL),
				                                     	new XElement(Namespace + "short-sql", q.ShortSql),
				                                     	new XElement(Namespace + "formatted-sql", q.FormattedSql)
				                                     	))
				                )
					)
				);
		}

		public override string JsonReportName
		{
			get { return "queriesByUrl"; }
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			// The JSON mirrors the XML layout but leaves out the total duration.
			return new JArray(StatementsByUrl.Select(x =>
				new JObject(
					new JProperty("url", x.Url),
					new JProperty("statementCount", x.Statements.Count),
					new JProperty("queries",
						new JArray(x.Statements.Select(q =>
							new JObject(
								new JProperty("averageDuration", q.AverageDuration),
								new JProperty("count", q.Count),
								new JProperty("isCached", q.IsCached),
								new JProperty("isDdl", q.IsDDL),
								new JProperty("shortSql", q.ShortSql),
								new JProperty("formattedSql", q.FormattedSql)
								))
							)
						)
					)
				));
		}
	}
}
