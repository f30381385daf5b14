/*
 * Tests client-side report logic that can run without WPF. It covers how a report row recognises
 * and absorbs a newer snapshot of itself, how the filter service judges report rows, and whether
 * each profile's export template has every token and a stylesheet. The Sessions and Operation
 * helpers build snapshots whose related-session count matches their Count.
 */
using System;
using System.IO;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.CosmosDB.Integration;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Exports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Shell;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// The report screens and the session list hold WPF collection views, which cannot load under
	/// Mono, so ExportModel cannot run here; these tests drive the rows, the filter and the export
	/// page those screens and the export use.
	/// </summary>
	public class ClientReportsTests
	{
		private static RelatedSessionSpecification[] Sessions(int count)
		{
			// Each session gets a fresh random id, so the only thing that carries over between
			// snapshots is the number of sessions.
			return Enumerable.Range(0, count).Select(x => new RelatedSessionSpecification { SessionId = Guid.NewGuid() }).ToArray();
		}

		private static RequestAggregationSnapshot Operation(string body, int count)
		{
			return new RequestAggregationSnapshot
			{
				RequestType = CosmosOperationType.Query, ShortRequestInfo = "Query", FormattedRequestInfo = "Query", Body = body,
				Count = count, AverageDuration = 4, RelatedSessions = Sessions(count)
			};
		}

		[Fact]
		public void A_report_row_is_matched_by_its_key_and_takes_the_newer_snapshot()
		{
			var operation = RequestAggregation.CreateFrom(Operation("SELECT * FROM c", 1));
			var newer = Operation("SELECT * FROM c", 2);

			// Both snapshots differ only in Count, so they count as the same request. A different
			// body makes them different requests.
			Assert.True(RequestToSnapshotComparer.IsSameRequest(operation, newer));
			Assert.False(RequestToSnapshotComparer.IsSameRequest(operation, Operation("SELECT * FROM d", 2)));
			operation.UpdateFrom(newer);
			Assert.Equal(2, operation.Count);
			Assert.Equal(2, operation.RelatedSessions.Count());

			var query = QueryAggregation.CreateFrom(new QueryAggregationSnapshot { RawSql = "SELECT 1", Count = 1, RelatedSessions = Sessions(1) });
			// UpdateFrom takes the newer count, average and session list; it does not add them to
			// the old values.
			query.UpdateFrom(new QueryAggregationSnapshot { RawSql = "SELECT 1", Count = 3, AverageDuration = 7, RelatedSessions = Sessions(2) });
			Assert.Equal(3, query.Count);
			Assert.Equal(7, query.AverageDuration);
			Assert.Equal(2, query.RelatedSessions.Count());
		}

		[Fact]
		public void A_filter_shows_cosmos_operations_and_still_judges_queries()
		{
			var filters = new FilterServiceModel(null);
			filters.Filters.Add(new FilterByDuration { Value = "4" });

			// The Cosmos operation row passes the duration filter. Queries are judged by their
			// average against 4: an average of 5 is shown and 3 is hidden.
			Assert.True(filters.FilterReportItem(RequestAggregation.CreateFrom(Operation("SELECT * FROM c", 1))));
			Assert.True(filters.FilterReportItem(new QueryAggregation { AverageDuration = 5 }));
			Assert.False(filters.FilterReportItem(new QueryAggregation { AverageDuration = 3 }));
		}

		[Theory]
		[InlineData(SqlProfile.Name)]
		[InlineData(CosmosDBProfile.Name)]
		public void The_export_page_of_each_profile_has_every_token_and_a_stylesheet(string profile)
		{
			var assembly = typeof(ExportModel).Assembly;
			// The resource name is the namespace plus the profile name plus "ReportTemplate.html",
			// for example SqlReportTemplate.html.
			using (var template = new StreamReader(assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports." + profile + "ReportTemplate.html")))
			{
				var html = template.ReadToEnd();
				// Every public static field of ExportConsts is read as a string token, and each
				// one must appear somewhere in the template.
				foreach (var token in typeof(ExportConsts).GetFields().Select(x => (string)x.GetValue(null)))
					Assert.Contains(token, html);
			}
			Assert.NotNull(assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports." + profile + ".css"));
		}
	}
}
