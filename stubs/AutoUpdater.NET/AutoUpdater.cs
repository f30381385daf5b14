/*
 * Stand-in for AutoUpdater.NET, the library that downloads and installs new builds, which no
 * registry here serves. It never touches the network: every check reports that no update is
 * available, and no download is made. Only what the client calls is here.
 */
using System;
using System.Reflection;

namespace AutoUpdaterDotNET
{
	public static class AutoUpdater
	{
		public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

		public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);

		public static event CheckForUpdateEventHandler CheckForUpdateEvent;

		// No remote data is ever fetched, so there is nothing to parse: nothing raises this.
		public static event ParseUpdateInfoHandler ParseUpdateInfoEvent { add { } remove { } }

		public static string DownloadPath { get; set; }

		public static string InstallationPath { get; set; }

		public static Version InstalledVersion { get; set; }

		public static void Start(string appCast, Assembly myAssembly = null)
		{
			var handler = CheckForUpdateEvent;
			if (handler != null)
				handler(new UpdateInfoEventArgs { CurrentVersion = (InstalledVersion ?? new Version(0, 0, 0)).ToString() });
		}

		public static bool DownloadUpdate(UpdateInfoEventArgs args)
		{
			return false;
		}
	}

	public class UpdateInfoEventArgs : EventArgs
	{
		public string CurrentVersion { get; set; }

		public string DownloadURL { get; set; }

		public bool IsUpdateAvailable { get; private set; }
	}

	public class ParseUpdateInfoEventArgs : EventArgs
	{
		public string RemoteData { get; private set; }

		public UpdateInfoEventArgs UpdateInfo { get; set; }
	}
}
