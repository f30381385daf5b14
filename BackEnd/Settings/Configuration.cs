/*
 * The backend's settings, held in the user's preferences: the alerts the user ignored and how
 * source files open from a stack trace.
 */
using System;
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.BackEnd.Settings
{
	[Serializable]
	public class Configuration
	{
		public Configuration()
		{
			IgnoredAlertsOnStatements = new List<IgnoredAlertInfo>();
			DefaultEditor = true;
		}

		/// <summary>
		/// Locked while read or changed: the client adds to it while the backend reads it.
		/// </summary>
		public ICollection<IgnoredAlertInfo> IgnoredAlertsOnStatements { get; set; }

		/// <summary>
		/// True opens source files with the program the system links to them; false with EditorPath.
		/// </summary>
		public bool DefaultEditor { get; set; }
		public string EditorPath { get; set; }

		/// <summary>
		/// Puts back the defaults of what a stored configuration lacks.
		/// </summary>
		public void EnsureIsValid()
		{
			if (IgnoredAlertsOnStatements == null)
				IgnoredAlertsOnStatements = new List<IgnoredAlertInfo>();
		}
	}

	[Serializable]
	public class IgnoredAlertInfo
	{
		public string Alert { get; set; }
		public string Operation { get; set; }
		public string[] StackTraceFrames { get; set; }
	}
}
