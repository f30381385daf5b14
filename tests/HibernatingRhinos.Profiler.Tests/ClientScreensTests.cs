/*
 * Exercises the logic behind the session, statement, filter and statistics screens without their
 * WPF views. The Statement helper turns a SQL string into a StatementModel whose flags come from
 * the text itself, so each filter case only needs two strings, one shown and one hidden. The last
 * fact sends records through FakeAppender to a real bridge and reads the usage and statistics it
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.Appender.Messages;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Statements.RawStatement;
using HibernatingRhinos.Profiler.Client.Statistics;
using Xunit;
using MessageType = HibernatingRhinos.Profiler.Appender.Messages.MessageWrapper.Types.MessageType;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// The session, statement and filter screens hold WPF collection views, which cannot load under
	/// Mono; these tests drive the logic those screens call.
	/// </summary>
	public class ClientScreensTests
	{
		private const string Session = "b2d0c6e8-0000-4000-8000-000000000001";

		/// <summary>
		/// The flags come from the text: "cached" sets IsCached, a "CREATE" prefix sets IsDDL and
		/// "transaction" sets IsTransaction. SessionStatementCount is the SQL length mod 2, so
		/// "SELECT 12" (9 characters) gives 1 and "SELECT 1" (8 characters) gives 0. inDatabase and
		/// total become InDatabase and InNHibernate.
		/// </summary>
		private static StatementModel Statement(string sql, int? inDatabase, int? total, params int[] rows)
		{
			return new StatementModel(new StatementSnapshot
			{
				StatementId = Guid.NewGuid(),
				RawSql = sql,
				FormattedSql = sql,
				ShortSql = sql,
				Alerts = new AlertInformation[0],
				Tables = new string[0],
				Parameters = new Parameter[0],
				Duration = new QueryDuration { InDatabase = inDatabase, InNHibernate = total },
				CountOfRows = rows,
				IsCached = sql.Contains("cached"),
				IsDDL = sql.StartsWith("CREATE"),
				IsTransaction = sql.Contains("transaction"),
				SessionStatementCount = sql.Length % 2
			});
		}

		[Fact]
		public void A_multiple_selection_aggregates_durations_and_row_counts()
		{
			var selection = new IStatementModel[] { Statement("SELECT 1", 2, 5, 1, 4), Statement("SELECT 2", null, 7, 3) };

			// InDatabase skips the null and stays 2, while the totals add up to 5 + 7 = 12.
			var duration = selection.Aggregate(x => x.Duration);
			Assert.Equal(2, duration.InDatabase);
			Assert.Equal(12, duration.InNHibernate);
			// Row counts are added by position: [1, 4] and [3] give [1 + 3, 4] = [4, 4].
			Assert.Equal(new[] { 4, 4 }, selection.Aggregate(x => x.CountOfRows));
			// When every statement has a null InDatabase, the aggregate stays null instead of
			// becoming 0.
			Assert.Null(new IStatementModel[] { Statement("SELECT 3", null, 1) }.Aggregate(x => x.Duration).InDatabase);
			Assert.Contains("-- statement #2", selection.Aggregate(x => x.RawSql));
		}

		[Fact]
		public void A_statement_takes_a_new_version_of_its_snapshot_and_skips_the_same_one()
		{
			var statement = Statement("SELECT 1", 1, 1);
			var same = statement.Snapshot;
			// Same statement id with the Etag raised by one. This is what makes UpdateWith treat
			// it as a newer version.
			var newer = new StatementSnapshot
			{
				StatementId = same.StatementId, Etag = same.Etag + 1, RawSql = same.RawSql, Alerts = new[] { AlertInformation.OrmError },
				Tables = new[] { "Orders" }, Parameters = new Parameter[0], Duration = same.Duration, CountOfRows = same.CountOfRows
			};

			// The current snapshot has an unchanged Etag, so UpdateWith returns false. The newer
			// one is applied and returns true.
			Assert.False(statement.UpdateWith(same));
			Assert.True(statement.UpdateWith(newer));
			Assert.Equal(AlertInformation.OrmError.Title, statement.Alerts.Single().Title);
			Assert.Equal("Orders", statement.Tables.Single().Name);
		}

		[Fact]
		public void Statements_match_for_the_diff_by_sql_cache_and_parameter_values()
		{
			var first = Statement("SELECT 1", 1, 1);
			// Durations do not affect matching; SQL text and the cached flag do.
			Assert.True(first.MatchWith(Statement("SELECT 1", 9, 9)));
			Assert.False(first.MatchWith(Statement("SELECT 2", 1, 1)));
			Assert.False(first.MatchWith(Statement("SELECT 1 -- cached", 1, 1)));

			var result = new SessionDiffResult();
			result.Add(first, null, DiffStatus.Removed);
			Assert.Equal(DiffStatus.Removed, result.GetStatementStatus(first));
			// A statement never added to the result is reported as Matched.
			Assert.Equal(DiffStatus.Matched, result.GetStatementStatus(Statement("SELECT 2", 1, 1)));
		}

		[Fact]
		public void The_sql_server_script_declares_a_decimal_that_holds_the_parameter_value()
		{
			var parameter = new DisplayParameter { Name = "@p0", Value = "15.25", Type = "Decimal" };
			var script = new SqlServerRawStatement("SELECT @p0", new List<DisplayParameter> { parameter }).GetRawSQLWithParams();
			// 15.25 has four digits, two of them after the point, hence decimal(4,2).
			Assert.StartsWith("declare @p0 decimal(4,2) set @p0 = 15.25", script);
		}

		[Fact]
		public void An_attached_application_details_list_its_instances()
		{
			var application = new AttachedApplication(null, "Shop");
			var instance = Guid.NewGuid();
			application.RegisterNewInstance(instance);
			Assert.Contains(instance.ToString(), application.Details);
		}

		private class FakeSession : IFilterableSessionSnapshot
		{
			public string Url { get; set; }
			public int StatementCount { get; set; }
		}

		/// <summary>
		/// Each case is a filter, the SQL it shows and the SQL it hides. "sql|ms" sets the total
		/// duration.
		/// </summary>
		public static IEnumerable<object[]> Filters()
		{
			yield return new object[] { new FilterByDuration { Value = "4" }, "SELECT 1|5", "SELECT 2|3" };
			yield return new object[] { new FilterByNotCached(), "SELECT 1", "SELECT 1 -- cached" };
			yield return new object[] { new FilterByNotTransaction(), "SELECT 1", "begin transaction" };
			yield return new object[] { new FilterByNonDDLStatements(), "SELECT 1", "CREATE TABLE t (id int)" };
			// Statement lengths make "SELECT 12" have one statement in its session and "SELECT 1"
			// have none.
			yield return new object[] { new FilterBySessionWithStatements(), "SELECT 12", "SELECT 1" };
		}

		[Theory]
		[MemberData(nameof(Filters))]
		public void Each_statement_filter_hides_what_it_should(IFilter filter, string shown, string hidden)
		{
			// The number after '|' becomes the total duration, defaulting to 1, and the database
			// duration stays null.
			Func<string, StatementModel> make = x => Statement(x.Split('|')[0], null, x.Contains('|') ? int.Parse(x.Split('|')[1]) : 1);
			var service = new FilterServiceModel(null);
			service.Filters.Add(filter);

			Assert.True(service.FilterStatement(make(shown)));
			Assert.False(service.FilterStatement(make(hidden)));
		}

		[Fact]
		public void Session_filters_hide_other_urls_static_files_and_empty_sessions()
		{
			var service = new FilterServiceModel(null);
			service.Filters.Add(new FilterBySessionUrl { Url = "orders" });
			service.Filters.Add(new FilterBySessionsGeneratedFromStaticFiles());
			service.Filters.Add(new FilterBySessionWithStatements());

			Assert.True(service.FilterSession(new FakeSession { Url = "http://shop/orders/1", StatementCount = 2 }));
			Assert.False(service.FilterSession(new FakeSession { Url = "http://shop/carts/1", StatementCount = 2 }));
			Assert.False(service.FilterSession(new FakeSession { Url = "http://shop/orders/logo.png", StatementCount = 2 }));
			Assert.False(service.FilterSession(new FakeSession { Url = "http://shop/orders/1", StatementCount = 0 }));

			// With AllFilters off, the carts session is shown; it fails only the URL filter.
			service.AllFilters = false;
			Assert.True(service.FilterSession(new FakeSession { Url = "http://shop/carts/1", StatementCount = 2 }));
		}

		[Fact]
		public void Usage_and_statistics_show_what_the_bridge_reports()
		{
			using (var bridge = new BackendBridge())
			{
				var port = FakeAppender.FreePort();
				bridge.Start(port, null);
				using (var appender = new FakeAppender(port))
				{
					// The Statistics record is sent with no session, so its session id goes out
					// empty.
					appender.Send(MessageType.EntityLoaded, Session, m => m.Entity = new EntityInfo { Name = "Order", Identifier = "1" })
						.Send(MessageType.EntityLoaded, Session, m => m.Entity = new EntityInfo { Name = "Order", Identifier = "2" })
						.Send(MessageType.OrmError, Session, m => m.Error = "Deadlock")
						.Send(MessageType.Statistics, null, m => m.Statistics = new StatisticsInfo { Name = "Factory", Values = { { "QueryExecutionCount", "3" } } });
				}
				// The wait uses the statistics snapshot because it arrives last.
				FakeAppender.WaitFor(bridge, n => bridge.Notifications.GetStatisticsSnapshots().Length == 1);

				var usage = bridge.Notifications.GetSessionUsageSnapshot(new Guid(Session));
				Assert.Equal(2, usage.EntitiesLoaded);
				// Alerts are counted per kind: one OrmError.
				Assert.Equal(1, usage.AggregatedAlerts[AlertInformation.OrmError]);

				var statistics = new StatisticsModel(bridge, null);
				var empty = new StatisticsSnapshot { Name = "Earlier", Statistics = new Dictionary<string, object>() };
				// Two placeholder entries are set first. The tick replaces them with the bridge's
				// single "Factory" entry and its one value.
				statistics.AllStatistics = new[] { empty, empty };
				statistics.Next();
				statistics.TimerTicked(this, EventArgs.Empty);
				Assert.Equal("Factory", statistics.DisplayName);
				Assert.Equal("3", statistics.SortedStatistics.Single().Value);
			}
		}
	}
}
