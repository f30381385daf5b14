/*
 * Integration tests that run captured SQL and show-plan requests against live PostgreSQL and
 * MariaDB servers through the profiler's client classes. The Databases fixture rebuilds the same
 * two tables in both servers before the tests run, and each test then opens its own connection
 * with Connection and Open. QueryExecuter tests collect failures from its Error event rather than
 * from exceptions. Plan tests build a show-plan service either directly or from the connection
 * type through ServiceType, then walk the returned step tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Queries;
using HibernatingRhinos.Profiler.Client.Queries.QueryPlan;
using HibernatingRhinos.Profiler.Client.Services;
using HibernatingRhinos.Profiler.Client.Statements;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	/// <summary>
	/// Runs against the PostgreSQL and MariaDB servers that .ci/run starts on 127.0.0.1, on the
	/// ports of PROFILER_TEST_PG_PORT and PROFILER_TEST_MARIADB_PORT (database profiler_tests,
	/// user and password profiler).
	/// </summary>
	public class QueryTests : IClassFixture<QueryTests.Databases>
	{
		/// <summary>
		/// Shared by several tests so that each server plans the same two-table join.
		/// </summary>
		private const string Join = "SELECT c.name, o.total FROM customers c JOIN orders o ON o.customer_id = c.id";


		/// <summary>
		/// Any server name other than "PostgreSQL" falls through to the MariaDB settings.
		/// </summary>
		private static ConnectionInfo Connection(string server)
		{
			if (server == "PostgreSQL")
				return new ConnectionInfo
				{
					ConnectionTypeName = new NpgsqlConnectionDefinition().ClassName,
					ConnectionString = "Host=127.0.0.1;Port=" + Port("PROFILER_TEST_PG_PORT", "55432") + ";Database=profiler_tests;Username=profiler;Password=profiler"
				};
			return new ConnectionInfo
			{
				ConnectionTypeName = new MySqlConnectionDefinition().ClassName,
				ConnectionString = "Server=127.0.0.1;Port=" + Port("PROFILER_TEST_MARIADB_PORT", "53306") + ";Database=profiler_tests;Uid=profiler;Pwd=profiler;SslMode=None"
			};
		}

		/// <summary>
		/// An unset variable gives the fallback port, so the tests also run outside the CI script.
		/// </summary>
		private static string Port(string variable, string fallback)
		{
			return Environment.GetEnvironmentVariable(variable) ?? fallback;
		}

		/// <summary>
		/// The caller owns the returned open connection and must dispose it.
		/// </summary>
		private static IDbConnection Open(ConnectionInfo info)
		{
			var connection = ConnectionBuilder.BuildConnectionFromInfo(info).Connection;
			connection.ConnectionString = info.ConnectionString;
			connection.Open();
			return connection;
		}

		/// <summary>
		/// isSelect becomes CanExecuteQuery, which QueryExecuter checks before running anything.
		/// </summary>
		private static StatementModel Captured(string sql, bool isSelect, params Parameter[] parameters)
		{
			return new StatementModel(new StatementSnapshot
			{
				RawSql = sql, FormattedSql = sql, CanExecuteQuery = isSelect, Parameters = parameters,
				Alerts = new AlertInformation[0], Tables = new string[0]
			});
		}

		/// <summary>
		/// The handler is attached before Execute so that errors raised during the run are
		/// collected; an empty list means the run succeeded.
		/// </summary>
		private static List<string> Run(QueryExecuter executer, ConnectionInfo info)
		{
			var errors = new List<string>();
			executer.Error += (message, e) => errors.Add(message);
			executer.Execute(info);
			return errors;
		}

		[Theory]
		[InlineData("PostgreSQL")]
		[InlineData("MariaDB")]
		public void A_captured_select_runs_with_its_parameters_and_returns_the_rows(string server)
		{
			// Orders total 20, 10 and 42.5, so "> 15.5" drops the 10 and ORDER BY o.id leaves
			// order 1 (customer 2, 20.00) and then order 3 (customer 1, 42.50); the test expects
			// @p1, captured as "0" of type Boolean, to equal FALSE.
			var executer = new QueryExecuter(Captured(Join + " WHERE o.total > @p0 AND @p1 = FALSE ORDER BY o.id", true,
				new Parameter { Name = "@p0", Value = "15.5", Type = "Decimal" },
				new Parameter { Name = "@p1", Value = "0", Type = "Boolean" }));

			Assert.Empty(Run(executer, Connection(server)));
			var rows = executer.Data.Tables.Cast<DataTable>().Single().Rows.Cast<DataRow>();
			Assert.Equal(new[] { "Ayende 20.00", "Oren 42.50" }, rows.Select(x => x[0] + " " + x[1]));
		}

		[Fact]
		public void Only_a_select_runs_and_a_bad_connection_string_is_reported_not_thrown()
		{
			var delete = new QueryExecuter(Captured("DELETE FROM orders", false));
			// A statement not marked as a select is refused with a message and leaves Data without
			// tables, so no DELETE reaches the server.
			Assert.Equal(new[] { "Only select statements can be executed." }, Run(delete, Connection("PostgreSQL")));
			Assert.Empty(delete.Data.Tables);

			var bad = new QueryExecuter(Captured(Join, true));
			var info = Connection("PostgreSQL");
			info.ConnectionString = "not a connection string";
			// The malformed string is reported as one error message instead of escaping as an
			// exception.
			Assert.Equal(new[] { "Could not open connection" }, Run(bad, info));
		}

		[Theory]
		[InlineData("PostgreSQL", "Join", "Seq Scan on customers c", "cost")]
		[InlineData("MariaDB", "JOIN", "SIMPLE o", "Key")]
		public void The_plan_of_a_join_is_a_tree_of_named_steps_with_properties(string server, string joinName, string tableStep, string property)
		{
			var info = Connection(server);
			using (var connection = Open(info))
			{
				// The service type is found by name, and its constructor is called with the SQL
				// and the open connection.
				var service = (IShowPlanService)Activator.CreateInstance(ServiceType(info), Join, connection);
				// The plan's root has a single child, the join step, whose two children are its
				// inputs.
				var join = service.GetPlan().Children.Single();

				Assert.Contains(joinName, join.Name);
				Assert.Equal(2, join.Children.Count());
				// Steps searches the whole tree, so the table step may sit at any depth below the
				// join.
				Assert.Contains(Steps(join), x => x.Name.EndsWith(tableStep) && x.VisibleProperties.ContainsKey(property));
			}
		}

		[Theory]
		[InlineData(" ORDER BY c.name")]
		[InlineData(" ORDER BY c.name, lower(c.name)")]
		public void A_PostgreSQL_sort_key_is_a_property_of_the_sort_step(string orderBy)
		{
			using (var connection = Open(Connection("PostgreSQL")))
			{
				// With the extra lower(c.name) term the Sort Key value still begins with the first
				// key.
				var sort = new NpgsqlShowPlanService(Join + orderBy, connection).GetPlan().Children.Single();

				Assert.Equal("Sort", sort.Name);
				Assert.StartsWith("c.name", sort.VisibleProperties["Sort Key"]);
			}
		}

		[Fact]
		public void A_MariaDB_plan_has_a_select_without_tables_each_step_of_a_union_and_the_ref_of_a_join()
		{
			using (var connection = Open(Connection("MariaDB")))
			{
				// A select without tables gives one step named by its select type plus a space and
				// an empty table name.
				Assert.Equal("SIMPLE ", new MySqlShowPlanService("SELECT 1", connection).GetPlan().Children.Single().Name);
				var union = new MySqlShowPlanService("SELECT id FROM customers UNION SELECT id FROM orders", connection).GetPlan();
				// A two-part UNION gives three steps under one parent: the two selects and the
				// step that merges them.
				Assert.Equal(3, union.Children.Single().Children.Count());
				// STRAIGHT_JOIN keeps customers first and FORCE INDEX makes orders look rows up by
				// customer_id, so the ref is the customer id column.
				var join = new MySqlShowPlanService("SELECT c.name, o.total FROM customers c STRAIGHT_JOIN orders o FORCE INDEX (customer_id) ON o.customer_id = c.id", connection).GetPlan();
				Assert.Equal("profiler_tests.c.id", join.Children.Single().VisibleProperties["Ref"]);
			}
		}

		/// <summary>
		/// Returns the step, then each child's subtree in turn, depth first.
		/// </summary>
		private static IEnumerable<QueryPlanStep> Steps(QueryPlanStep step)
		{
			return new[] { step }.Concat(step.Children.SelectMany(Steps));
		}

		/// <summary>
		/// What QueryPlanModel.InferServiceTypeFromConnection does, which Mono cannot run: it looks
		/// through every type of the client assembly, and the WPF ones do not load there.
		/// </summary>
		private static Type ServiceType(ConnectionInfo info)
		{
			// Finds the available connection definition whose class name matches the connection,
			// e.g. NpgsqlConnectionDefinition for PostgreSQL.
			var definition = Profile.Current.GetAvailableConnectionTypes().First(x => x.ClassName == info.ConnectionTypeName);
			// Maps a name such as NpgsqlConnectionDefinition to NpgsqlShowPlanService in
			// IShowPlanService's namespace; GetType returns null if no such type exists.
			return typeof(IShowPlanService).Assembly.GetType(typeof(IShowPlanService).Namespace + "." + definition.GetType().Name.Replace("ConnectionDefinition", "ShowPlanService"));
		}

		/// <summary>
		/// Two customers with orders, made anew in each database.
		/// </summary>
		public class Databases
		{
			/// <summary>
			/// xUnit builds this fixture once for the class, so every test sees the same three
			/// orders.
			/// </summary>
			public Databases()
			{
				foreach (var server in new[] { "PostgreSQL", "MariaDB" })
				{
					using (var connection = Open(Connection(server)))
					{
						// orders is dropped first because its customer_id references customers.
						Execute(connection, "DROP TABLE IF EXISTS orders");
						Execute(connection, "DROP TABLE IF EXISTS customers");
						Execute(connection, "CREATE TABLE customers (id INT PRIMARY KEY, name VARCHAR(50))");
						Execute(connection, "CREATE TABLE orders (id INT PRIMARY KEY, customer_id INT REFERENCES customers (id), total DECIMAL(10, 2))");
						foreach (var customer in new object[][] { new object[] { 1, "Oren" }, new object[] { 2, "Ayende" } })
							Execute(connection, "INSERT INTO customers (id, name) VALUES (@p0, @p1)", customer);
						// Each row is id, customer id and total; customer 1 gets the 10 and 42.5
						// orders.
						foreach (var order in new object[][] { new object[] { 1, 2, 20m }, new object[] { 2, 1, 10m }, new object[] { 3, 1, 42.5m } })
							Execute(connection, "INSERT INTO orders (id, customer_id, total) VALUES (@p0, @p1, @p2)", order);
					}
				}
			}

			private static void Execute(IDbConnection connection, string sql, params object[] values)
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = sql;
					for (var i = 0; i < values.Length; i++)
					{
						var parameter = command.CreateParameter();
						parameter.ParameterName = "@p" + i;
						parameter.Value = values[i];
						command.Parameters.Add(parameter);
					}
					command.ExecuteNonQuery();
				}
			}
		}
	}
}
