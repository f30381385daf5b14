/*
 * What the user chose and what the program keeps between runs: the port to listen on, the
 * backend's configuration (alert thresholds, ignored alerts), the database connection for running
 * statements again, the filters, the remote connections, the details for error reports and
 * whether the licence agreement was accepted.
 */
using System;
using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd.Infrastructure;
using HibernatingRhinos.Profiler.BackEnd.Settings;
using HibernatingRhinos.Profiler.Client.Filtering;

namespace HibernatingRhinos.Profiler.Client.Settings
{
	public class UserPreferences
	{
		public const int DefaultListenPort = 22897;

		public UserPreferences()
		{
			ListenPort = DefaultListenPort;
			Configuration = new Configuration();
			Filters = new List<IFilter>();
			RemoteConnections = new List<PersistentRemoteConnection>();
			UserId = Guid.NewGuid();
			AutoUpdate = true;
		}

		public int ListenPort { get; set; }
		public Configuration Configuration { get; set; }
		public ConnectionInfo ConnectionInfo { get; set; }
		public List<IFilter> Filters { get; set; }
		public IList<PersistentRemoteConnection> RemoteConnections { get; set; }
		public string EmailAddress { get; set; }
		public Guid UserId { get; set; }
		public bool AutoUpdate { get; set; }
		public bool LicenseAgreementAccepted { get; set; }

		/// <summary>
		/// The connection to run statements on; null when none was chosen.
		/// </summary>
		public ConnectionInfo GetCurrentConnection()
		{
			if (ConnectionInfo == null || string.IsNullOrEmpty(ConnectionInfo.ConnectionString))
				return null;
			return ConnectionInfo;
		}
	}

	public class PersistentRemoteConnection
	{
		public string Host { get; set; }
		public string Port { get; set; }
		public string Password { get; set; }
		public string Alias { get; set; }
	}
}
