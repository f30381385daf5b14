/*
 * Holds the parsed startup options that decide which command runs and how.
 */
using System.IO;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Settings;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	public class ProfArguments
	{
		public bool CmdLineMode;
		public int Port;
		public string InputFile;
		public string LicensePath;
		public bool Shutdown;
		public string File = Profile.CurrentProfile + " Report.json";
		/// <summary>
		/// One slot holding the enum's default value, so a single format is exported unless the
		/// parser replaces it.
		/// </summary>
		public ReportFormat[] ReportFormat = new Startup.ReportFormat[1];
		public int SpecifiedPortOrDefaultPort
		{
			get
			{
				// Zero means no port was given, so the port from user settings is used.
				if (Port != 0)
					return Port;
				return UserPreferencesHolder.UserSettings.ListenPort;
			}
		}
		public bool GuiMode
		{
			get { return CmdLineMode == false && Shutdown == false; }
		}
		public string ContextFile;

	}
}
