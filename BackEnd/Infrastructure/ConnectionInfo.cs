/*
 * The database connection the user chose for running captured statements again: the ADO.NET
 * connection type by name, the assembly that holds it when it is not a framework one, and the
 * connection string.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd.Infrastructure
{
	[Serializable]
	public class ConnectionInfo
	{
		public string ConnectionString { get; set; }
		public string ConnectionTypeName { get; set; }
		public string FullPathToAssembly { get; set; }
	}
}
