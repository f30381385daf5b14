/*
 * Report that groups request aggregations by calling method, keyed by FullName. For each incoming
 * snapshot it either updates the item with the same FullName or yields a new MethodRequest for the
 * base class to append. The XML and JSON exports walk each method's unfiltered entries, not the
 * filtered view. They give each distinct aggregation a number through a shared dictionary, so
 * equal aggregations listed under several methods carry one id.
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
	[Serializable]
	public class RequestsByMethodModel :
		AbstractReportModel<MethodRequestsSnapshot, MethodRequest, RequestAggregation>
	{
		public RequestsByMethodModel(Func<IEnumerable<MethodRequestsSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(getSnapshot, filterService, trackingService)
		{
			DisplayName = "Operations By Method";
		}

		protected override IEnumerable<MethodRequest> UpdateExistingAndYieldNew(
			IEnumerable<MethodRequestsSnapshot> snapshots)
		{
			foreach (var snapshot in snapshots)
			{
				// This is a linear search of Items, and the first item with an equal FullName
				// wins.
				var existing = Items.Where(shot => shot.FullName == snapshot.FullName)
					.FirstOrDefault();
				if (existing == null)
				{
					yield return MethodRequest.CreateFrom(snapshot, filterService, trackingService);
				}
				else
				{
					existing.UpdateFrom(snapshot);
				}
			}
		}

		public override string JsonReportName
		{
			get { return "operationsByMethod"; }
		}

		public override XElement ExportReportToXml()
		{
			var queryCount = 0;
			var indexes = new Dictionary<RequestAggregation, int>();
			// Ids are handed out in first-seen order from 0. For aggregations A, B, A the ids are
			// 0, 1, 0.
			Func<RequestAggregation, int> getId = queryAgg =>
			{
				int value;
				if (indexes.TryGetValue(queryAgg, out value))
					return value;
				var id = queryCount++;
				indexes[queryAgg] = id;
				return id;
			};
			// Each method element has its full-name and an operation-count of all unfiltered
			// entries. Entries hidden by filters are still exported. The XML entries carry no
			// request type.
			return new XElement(Namespace + "operations-by-method",
				Items.Select(x => new XElement(Namespace + "method",
					new XAttribute("full-name", x.FullName),
					new XAttribute("operation-count", x.UnfilteredItems.Count),
					x.UnfilteredItems.Select(q => (new XElement(Namespace + "operation",
						new XAttribute("operation-id", getId(q)),
						q.AverageDuration.ToXml("average-duration"),
						q.AverageRequestCharge.ToXml("average-request-charge"),
						new XElement(Namespace + "count", q.Count),
						new XElement(Namespace + "short-operation-info", q.ShortRequestInfo),
						new XElement(Namespace + "formatted-operation-info", q.FormattedRequestInfo)))))));
		}

		public override JContainer ExportReportToJson()
		{
			var queryCount = 0;
			var indexes = new Dictionary<RequestAggregation, int>();
			Func<RequestAggregation, int> getId = queryAgg =>
			{
				int value;
				if (indexes.TryGetValue(queryAgg, out value))
					return value;
				var id = queryCount++;
				indexes[queryAgg] = id;
				return id;
			};
			// The JArray constructor enumerates the Select at once, so ids are numbered in output
			// order. The key names for the count, the list and the two info texts come from
			// Profile.Current.Translate and depend on the current profile.
			return new JArray(Items.Select(x => new JObject(
				new JProperty("fullName", x.FullName),
				new JProperty(Profile.Current.Translate("[[statementCount]]"), x.UnfilteredItems.Count),
				new JProperty(Profile.Current.Translate("[[queries]]"),
					new JArray(x.UnfilteredItems.Select(q => (new JObject(
						new JProperty("queryId", getId(q)),
						new JProperty("averageDuration", q.AverageDuration),
						new JProperty("operationType", q.RequestType.ToString()),
						new JProperty("averageRequestCharge", q.AverageRequestCharge),
						new JProperty("count", q.Count),
						new JProperty(Profile.Current.Translate("[[shortSql]]"), q.ShortRequestInfo),
						new JProperty(Profile.Current.Translate("[[formattedSql]]"), q.FormattedRequestInfo)
					))))))
			));
		}
	}
}
