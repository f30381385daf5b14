/*
 * Report that groups request aggregations by URL. A snapshot with an already known Url updates
 * that UrlRequest, and any other snapshot is yielded as a new row for the base class to append.
 * Both exports write every URL with all of its unfiltered entries. Unlike the by-method report,
 * they give entries no ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public class RequestsByUrlModel :
		AbstractReportModel<UrlRequestsSnapshot, UrlRequest, RequestAggregation>
	{
		public RequestsByUrlModel(Func<IEnumerable<UrlRequestsSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(getSnapshot, filterService, trackingService)
		{
			DisplayName = "Operations By Url";
		}


		/// <summary>
		/// This runs lazily, so existing rows are updated only while the base Update enumerates the
		/// result.
		/// </summary>
		protected override IEnumerable<UrlRequest> UpdateExistingAndYieldNew(
			IEnumerable<UrlRequestsSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// String == compares ordinally and is case-sensitive, so "/a" and "/A" become
				// separate rows.
				var existing = Items.FirstOrDefault(shot => shot.Url == snapshot.Url);
				if (existing == null)
				{
					yield return UrlRequest.CreateFrom(snapshot, filterService, trackingService);
				}
				else
				{
					existing.UpdateFrom(snapshot);
				}
			}
		}

		public override string JsonReportName
		{
			get { return "operationsByUrl"; }
		}

		public override XElement ExportReportToXml()
		{
			// The root's url-count is the number of URL rows. Each url's operation-count counts
			// every entry, including those a filter hides. The XML omits the request type.
			return new XElement(Namespace + "operations-by-url",
			                    new XAttribute("url-count", Items.Count),
			                    Items.Select(x =>
			                                 new XElement(Namespace + "url",
			                                              new XAttribute("url", x.Url),
			                                              new XAttribute("operation-count", x.UnfilteredItems.Count),
			                                              x.UnfilteredItems.Select(q => (new XElement(Namespace + "operation",
			                                                                                          q.AverageDuration.ToXml("average-duration"),
			                                                                                          q.AverageRequestCharge.ToXml("average-request-charge"),
			                                                                                          new XElement(Namespace + "count", q.Count),
			                                                                                          new XElement(Namespace + "short-operation-info", q.ShortRequestInfo),
			                                                                                          new XElement(Namespace + "formatted-operation-info", q.FormattedRequestInfo)))))));
		}

		public override JContainer ExportReportToJson()
		{
			// This produces one object per URL. The count, list and info key names are translated
			// through the current profile, and operationType is the text of RequestType.
			return new JArray(Items.Select(x => new JObject(
				new JProperty("url", x.Url),
				new JProperty(Profile.Current.Translate("[[statementCount]]"), x.UnfilteredItems.Count),
				new JProperty(Profile.Current.Translate("[[queries]]"),
				              new JArray(x.UnfilteredItems.Select(q => (new JObject(
				                                  	new JProperty("averageDuration", q.AverageDuration),
				                                  	new JProperty("averageRequestCharge", q.AverageRequestCharge),
				                                  	new JProperty("operationType", q.RequestType.ToString()),
				                                  	new JProperty("count", q.Count),
				                                  	new JProperty(Profile.Current.Translate("[[shortSql]]"), q.ShortRequestInfo),
				                                  	new JProperty(Profile.Current.Translate("[[formattedSql]]"), q.FormattedRequestInfo)
				                                  	))))))));
		}
	}
}
