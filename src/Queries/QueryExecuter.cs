/*
 * Runs a captured statement against a database and copies its result sets into a DataSet for
 * display, reporting failures through the Error event instead of throwing. Execute loads the
 * provider's connection type by name, creates and opens the connection, then runs either the
 * edited text or the raw SQL with its captured parameters inside a transaction that is rolled
 * back. If unmodified raw SQL fails, the formatted SQL is tried once. Each result set becomes a
 * DataTable of at most 500 rows, and the values are passed through FormatForDisplay.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.Client.Statements;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Queries
{
	public class QueryExecuter
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (QueryExecuter));
		public DataSet Data { get; private set; }
		public StatementModel Statement { get; private set; }

		public event Action<string, Exception> Error = delegate { };

		public QueryExecuter(StatementModel statement)
		{
			Statement = statement;
		}

		public void Execute(ConnectionInfo connectionInfo)
		{
			// Data is replaced before any check, so after a failed call it holds an empty DataSet
			// rather than a previous result.
			Data = new DataSet();

			if (!Statement.Snapshot.CanExecuteQuery)
			{
				GotError("Only select statements can be executed.");
				return;
			}

			IDbConnection connection = null;
			try
			{
				if (string.IsNullOrEmpty(connectionInfo.ConnectionString))
				{
					GotError("Can not execute query when connection string is not valid.");
					return;
				}

				if (string.IsNullOrEmpty(connectionInfo.ConnectionTypeName))
				{
					GotError("Can not execute query when the connection type is not specified.");
					return;
				}
				Type connectionType = null;
				try
				{
					connectionType = GetTypeForConnection(connectionInfo);
				}
				catch(Exception e)
				{
					GotError(string.Format("Could not load connection type: {0}. {1}",connectionInfo.ConnectionTypeName, e));
					return;
				}

				// GetTypeForConnection returns null instead of throwing when the assembly has no
				// such type, so a missing type is reported separately from a load failure.
				if (connectionType == null)
				{
					GotError("Could not find connection type: " + connectionInfo.ConnectionTypeName);
					return;
				}
				try
				{
					connection = (IDbConnection)Activator.CreateInstance(connectionType);
				}
				catch (Exception e)
				{
					GotError("Could not create an instance of " + connectionInfo.ConnectionTypeName, e);
					return;
				}

                var connectionTypeAssembly = connection.GetType().Assembly;
                // While the connection string is set and the connection opened, name-based loads
                // of the provider's own assembly are answered with the already loaded assembly,
                // which matters when it came from a file path through LoadFrom; the finally block
                // removes the handler on both success and failure.
                ResolveEventHandler resolveDelegate = (sender, args) => args.Name == connectionTypeAssembly.FullName ? connectionTypeAssembly : null;
				AppDomain.CurrentDomain.AssemblyResolve += resolveDelegate; 
				try
                {

					connection.ConnectionString = connectionInfo.ConnectionString;
				    connection.Open();
				}
				catch (Exception e)
				{
					GotError("Could not open connection", e);
					return;
				}
                finally
                {
					AppDomain.CurrentDomain.AssemblyResolve -= resolveDelegate; 
                }

				using (var transaction = connection.BeginTransaction())
				using (var command = connection.CreateCommand())
				{
					command.Transaction = transaction;
					// Edited text runs as is, without the captured parameters; only the unmodified
					// raw SQL has them rebound by name.
					if (Statement.IsSqlModified)
					{
						command.CommandText = Statement.Text;
					}
					else
					{
						command.CommandText = Statement.Snapshot.RawSql;
						var snapshotParameters = Statement.Snapshot.Parameters;
					    if (snapshotParameters != null)
					    {
					        foreach (Parameter parameter in snapshotParameters)
					        {
					            var dbDataParameter = command.CreateParameter();
					            dbDataParameter.ParameterName = parameter.Name;
					            dbDataParameter.Value = parameter.GetParameterValue();
					            SqlParameter sqlParam = dbDataParameter as SqlParameter;
					            if (sqlParam != null)
                                    // Structured parameters without a type name default to the integer list table type
					                if (sqlParam.SqlDbType == System.Data.SqlDbType.Structured)
					                    if (string.IsNullOrEmpty(sqlParam.TypeName))
					                        sqlParam.TypeName = "IntegerListTableType";
					            command.Parameters.Add(dbDataParameter);
					        }
					    }
					}
					IDataReader reader;
					try
					{
						reader = command.ExecuteReader();
					}
					catch (Exception e)
					{
						if (Statement.IsSqlModified)
						{
							Logger.Info("Failed to execute modified query: " + command.CommandText, e);
							GotError("Error when executing modified statement", e);
							return;
						}
						Logger.Info("Failed to execute query: " + command.CommandText, e);

						// The same command, transaction and parameters are reused with the
						// formatted SQL; if this also fails, the first exception is the one
						// reported and the second is only logged.
						try
						{
							command.CommandText = Statement.FormattedSql;
							reader = command.ExecuteReader();
						}
						catch (Exception formattedError)
						{
							Logger.Info("Failed to execute formatted query: " + Statement.FormattedSql, formattedError);
							GotError("Error when executing statement", e);
							return;
						}
					}
					try
					{
						do
						{
							var table = Data.Tables.Add();
							foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
							{
								var columnName = (string)schemaRow["ColumnName"];
								// Column names must be unique within a DataTable, so repeated
								// names get trailing spaces: two Id columns become "Id" and "Id ".
								while (table.Columns.Contains(columnName))
								{
									columnName += " ";
								}
								table.Columns.Add(columnName);
							}
							// Read runs before the count test, so once 500 rows are kept, one more
							// row is consumed and dropped before moving to the next result set.
							while (reader.Read() && table.Rows.Count < 500)
							{
								var row = table.NewRow();
								for (int i = 0; i < table.Columns.Count; i++)
								{
									row[i] = FormatForDisplay(reader[i]);
								}
								table.Rows.Add(row);
							}
						} while (reader.NextResult());

					}
					catch (Exception e)
					{
						GotError("Could not read data from statement", e);
						return;
					}
					finally
					{
						if (reader != null)
							reader.Dispose();
					}
					transaction.Rollback(); // rollback so we would not actually modify the data here
				}
			}
			catch (Exception e)
			{
				GotError("Error when executing statement", e);
			}
			finally
			{
				if (connection != null)
					connection.Dispose();
			}
		}

		/// <summary>
		/// The logged text adds the last Win32 error code and the full exception, but Error is
		/// raised with only the short message and the exception.
		/// </summary>
		private void GotError(string message, Exception e = null)
		{
			var err = "Cannot execute a query. " + message;
			var win32Error = Marshal.GetLastWin32Error();
			err += Environment.NewLine + "Win32 Error: " + win32Error;
			if (e != null)
				err += Environment.NewLine + e;
			Logger.Debug(err);
			Error(message, e);
		}

		/// <summary>
		/// DBNull becomes the text NULL and byte arrays become uppercase hex with a 0x prefix, so
		/// the bytes 0x0A and 0xFF show as 0x0AFF; other values are returned unchanged.
		/// </summary>
		private static object FormatForDisplay(object o)
		{
			if (o == DBNull.Value)
				return "NULL";
			byte[] bytes = o as byte[];
			if (bytes == null)
				return o;
			var builder = new StringBuilder("0x");
			foreach (var b in bytes)
			{
				builder.Append(b.ToString("X2"));
			}
			return builder.ToString();
		}


		/// <summary>
		/// Without an assembly path the name goes to Type.GetType; with a path the assembly is
		/// loaded from that file and searched. Both return null when the type is absent.
		/// </summary>
		private static Type GetTypeForConnection(ConnectionInfo connectionInfo)
		{
			if (string.IsNullOrEmpty(connectionInfo.FullPathToAssembly))
				return Type.GetType(connectionInfo.ConnectionTypeName);

			var assembly = Assembly.LoadFrom(connectionInfo.FullPathToAssembly);
			return assembly.GetType(connectionInfo.ConnectionTypeName);
		}
	}
}
