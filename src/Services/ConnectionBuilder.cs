/*
 * Creates an IDbConnection instance from a ConnectionInfo that names a provider type and,
 * optionally, the assembly file that holds it. Every outcome comes back as a Result instead of a
 * thrown exception. Validation, type-loading and instantiation failures each become an Error text;
 * instantiation failures also carry the Exception. Callers check WasSuccessful. The connection is
 * returned unopened, and its ConnectionString is not assigned here.
 */
using System;
using System.Data;
using System.Reflection;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public static class ConnectionBuilder
	{
		private static Type GetTypeForConnection(ConnectionInfo connectionInfo)
		{
			// Without an assembly path, Type.GetType needs an assembly-qualified name unless the
			// type lives in the calling assembly or mscorlib. With a path, that file is loaded and
			// searched instead.
			if (string.IsNullOrEmpty(connectionInfo.FullPathToAssembly))
				return Type.GetType(connectionInfo.ConnectionTypeName);
			return Assembly.LoadFrom(connectionInfo.FullPathToAssembly).GetType(connectionInfo.ConnectionTypeName);
		}

		public static Result BuildConnectionFromInfo(ConnectionInfo connectionInfo)
		{
			if (connectionInfo == null)
				return new Result("Can not execute query when connection info is null.");
			if (string.IsNullOrEmpty(connectionInfo.ConnectionString))
				return new Result("Can not execute query when connection string is not valid.");
			if (string.IsNullOrEmpty(connectionInfo.ConnectionTypeName))
				return new Result("Can not execute query when the connection type is not specified.");

			Type connectionType = null;
			try
			{
				connectionType = GetTypeForConnection(connectionInfo);
			}
			catch (Exception exception)
			{
				return new Result(string.Format("Could not load connection type: {0}. {1}", connectionInfo.ConnectionTypeName, exception));
			}

			// Both lookups return null instead of throwing when the name is not found, so an
			// unknown type name ends here.
			if (connectionType == null)
				return new Result("Could not find connection type: " + connectionInfo.ConnectionTypeName);

			try
			{
				// A type that does not implement IDbConnection fails the cast and is handled by
				// the general catch.
				return new Result((IDbConnection)Activator.CreateInstance(connectionType));
			}
			catch (TypeInitializationException typeInitializationException)
			{
				Exception exception = typeInitializationException;
				// A provider whose static initialisation fails surfaces as
				// TypeInitializationException. One Oracle client mismatch, matched by exception
				// type name and exact message, is replaced with step-by-step instructions that
				// keep the original as the inner exception.
				if (typeInitializationException.InnerException != null &&
				    typeInitializationException.InnerException.GetType().Name == "OracleException" &&
				    typeInitializationException.InnerException.Message == @"The provider is not compatible with the version of Oracle client")
				{
					exception = new InvalidOperationException(
						"OracleException: " + typeInitializationException.InnerException.Message +
						Environment.NewLine +
						"Fix instructions:" +
						Environment.NewLine +
						"1. Go to Oracle website and download the '64-bit Oracle Data Access Components (ODAC)'" +
						Environment.NewLine +
						"2. Install it." +
						Environment.NewLine +
						"3. Target the x64 platform in your project." +
						Environment.NewLine +
						"4. Replace all of the Oracle.DataAccess.dll references in your projects with the x64 version. Tip: You can use the 'odp.net.x64' nuget package.",
						typeInitializationException);
				}

				Log.Error(exception);
				return new Result("Could not create an instance of " + connectionInfo.ConnectionTypeName)
				{
					Exception = exception
				};
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				return new Result("Could not create an instance of " + connectionInfo.ConnectionTypeName)
				{
					Exception = ex
				};
			}
		}

		public class Result
		{
			public Result(string error)
			{
				Error = error;
			}
			public Result(IDbConnection connection)
			{
				Connection = connection;
			}

			public IDbConnection Connection { get; set; }

			/// <summary>
			/// Success is judged only by a non-null Connection. The error constructor leaves
			/// Connection null.
			/// </summary>
			public bool WasSuccessful
			{
				get { return Connection != null; }
			}

			public string Error { get; set; }
			public Exception Exception { get; set; }
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionBuilder));
	}
}
