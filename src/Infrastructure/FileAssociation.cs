/*
 * Links the profile's capture files to this program for the current user, so that opening a
 * capture starts the program with it as the context file.
 */
using System.Reflection;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Microsoft.Win32;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	public static class FileAssociation
	{
		public static void SetupAssociation()
		{
			var extension = "." + Profile.Current.ShortName;
			var progId = Profile.Current.ShortName + ".Capture";
			var command = "\"" + Assembly.GetEntryAssembly().Location + "\" /ContextFile:\"%1\"";
			using (var classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
			{
				using (var key = classes.CreateSubKey(extension))
					key.SetValue("", progId);
				using (var key = classes.CreateSubKey(progId))
					key.SetValue("", Profile.CurrentProfileDisplayName + " capture");
				using (var key = classes.CreateSubKey(progId + @"\shell\open\command"))
					key.SetValue("", command);
			}
		}
	}
}
