/*
 * A database connection a profile can run statements on. ClassName is the ADO.NET connection type
 * the client loads by name; the definition's own type name, with "ConnectionDefinition" replaced by
 * "ShowPlanService", names the client's service that shows the query plan.
 */
namespace HibernatingRhinos.Profiler.BackEnd.Profiles
{
	public abstract class ConnectionDefinition
	{
		protected ConnectionDefinition(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }
	}

	public class SqlServerConnectionDefinition : ConnectionDefinition
	{
		public SqlServerConnectionDefinition()
			: base("System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
		{
		}
	}

	public class NpgsqlConnectionDefinition : ConnectionDefinition
	{
		public NpgsqlConnectionDefinition()
			: base("Npgsql.NpgsqlConnection, Npgsql")
		{
		}
	}

	public class MySqlConnectionDefinition : ConnectionDefinition
	{
		public MySqlConnectionDefinition()
			: base("MySqlConnector.MySqlConnection, MySqlConnector")
		{
		}
	}

	public class OracleConnectionDefinition : ConnectionDefinition
	{
		public OracleConnectionDefinition()
			: base("Oracle.DataAccess.Client.OracleConnection, Oracle.DataAccess")
		{
		}
	}

	public class ManagedOracleConnectionDefinition : ConnectionDefinition
	{
		public ManagedOracleConnectionDefinition()
			: base("Oracle.ManagedDataAccess.Client.OracleConnection, Oracle.ManagedDataAccess")
		{
		}
	}
}
