/*
 * Builds the "Queries By Url" report, keeping one UrlQuery per distinct URL. Each update refreshes
 * items whose Url matches a snapshot and yields new items for the unmatched snapshots. The XML and
 * JSON exports walk Items and each URL's UnfilteredItems and write the duration, count, flags and
 * SQL text of every query. Unlike the table report, no query ids are assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	[Serializable]
	public class QueriesByUrlModel : AbstractReportModel<UrlQueriesSnapshot, UrlQuery, QueryAggregation>
	{
		public QueriesByUrlModel(Func<IEnumerable<UrlQueriesSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(getSnapshot, filterService, trackingService)
		{
			DisplayName = "Queries By Url";
		}

		/// <summary>
		/// Nothing runs until the caller enumerates, and only snapshots without a URL match are
		/// returned to it.
		/// </summary>
		protected override IEnumerable<UrlQuery> UpdateExistingAndYieldNew(
			IEnumerable<UrlQueriesSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// Compares ordinally against every current item, so each call costs items times
				// snapshots comparisons. A null Url matches only another null Url.
				var urlQuery = Items.FirstOrDefault(shot => shot.Url == snapshot.Url);
			    if (urlQuery == null)
			    {
			        yield return UrlQuery.CreateFrom(snapshot, filterService, trackingService);
			    }
			    else
			    {
			        urlQuery.UpdateFrom(snapshot);
			    }
			}
		}

        public override string JsonReportName
        {
            get { return "queriesByUrl"; }
        }

        public override XElement ExportReportToXml()
        {
            // url-count is the number of items. Each statement-count is the size of the same
            // UnfilteredItems collection whose queries are written below it, so that count and the
            // number of query elements agree.
            return new XElement(Namespace + "queries-by-url",
                new XAttribute("url-count", Items.Count),
                Items.Select(x =>
                    new XElement(Namespace + "url",
                        new XAttribute("url", x.Url),
                        new XAttribute("statement-count", x.UnfilteredItems.Count),
                        x.UnfilteredItems.Select(q => new XElement(Namespace + "query",
                            q.Duration.ToXml(),
                            q.AverageDuration.ToXml("average-duration"),
                            new XElement(Namespace + "count", q.Count),
                            new XAttribute("is-cached", q.IsCached),
                            new XAttribute("is-ddl", q.IsDDL),
                            new XElement(Namespace + "short-sql", q.ShortSql),
                            new XElement(Namespace + "formatted-sql", q.FormattedSql)
                        )))
                ));
        }
        
        /// <summary>
        /// Follows the XML layout but omits the Duration object and the root URL count, which here
        /// is simply the array's length.
        /// </summary>
        public override Newtonsoft.Json.Linq.JContainer ExportReportToJson()
        {
            return new Newtonsoft.Json.Linq.JArray(
                Items.Select(x =>
                    new Newtonsoft.Json.Linq.JObject(
                        new Newtonsoft.Json.Linq.JProperty("url", x.Url),
                        new Newtonsoft.Json.Linq.JProperty("statementCount", x.UnfilteredItems.Count),
                        new Newtonsoft.Json.Linq.JProperty("queries",
                            new Newtonsoft.Json.Linq.JArray(x.UnfilteredItems.Select(q => new Newtonsoft.Json.Linq.JObject(
                                new Newtonsoft.Json.Linq.JProperty("averageDuration", q.AverageDuration),
                                new Newtonsoft.Json.Linq.JProperty("count", q.Count),
                                new Newtonsoft.Json.Linq.JProperty("isCached", q.IsCached),
                                new Newtonsoft.Json.Linq.JProperty("isDdl", q.IsDDL),
                                new Newtonsoft.Json.Linq.JProperty("shortSql", q.ShortSql),
                                new Newtonsoft.Json.Linq.JProperty("formattedSql", q.FormattedSql)
                            ))))
                    )
                ));            
        }
        
	}
}
