/*
 * Runs periodic update checks through AutoUpdater.NET and reports their state through the Info
 * object. Configure must run first: it hooks the check and parse events and sets the download
 * folder, installed version and installation path. CheckForUpdates schedules a one-shot timer that
 * calls AutoUpdater.Start. The parse handler turns the remote build number into a version, and the
 * check handler stores the result in updateInfo and updates Info. ApplyUpdates later downloads
 * that stored update; a failure reschedules the check with a growing delay, up to five retries,
 * and after that the old-version warning is shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using AutoUpdaterDotNET;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Settings;
using log4net;
using Rhino.Licensing;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate
{
	public class ProfilerAutoUpdate
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProfilerAutoUpdate));
		private Timer timer;
		private int failuresNumber;
		private bool autoUpdateAllowed;
		private UpdateInfoEventArgs updateInfo;
		private const int minute = 1000 * 60;
		public const string UpgradeToBuildText = "Upgrade to Build #{0}";

		/// <summary>
		/// Set from outside. When it is true, an available update is only reported and ApplyUpdates
		/// throws.
		/// </summary>
		public static bool IsLicenseDoesNotAllowAutoUpdate { get; set; }

		public ProfilerAutoUpdate()
		{
			Info = new ProfilerUpdateInfo();
		}

		public ProfilerUpdateInfo Info { get; private set; }

		public ProfilerAutoUpdate Configure()
		{
			AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
			AutoUpdater.ParseUpdateInfoEvent += AutoUpdaterOnParseUpdateInfoEvent;

			AutoUpdater.DownloadPath = GetUpdateDirectory();

			var versionInfo = FileVersionInfo.GetVersionInfo(typeof(ProfilerAutoUpdate).Assembly.Location);
			// Only the major, minor and build parts are used, matching the three-part
			// CurrentVersion produced in the parse handler.
			AutoUpdater.InstalledVersion = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart);

			var workingDirectory = new DirectoryInfo(Environment.CurrentDirectory);
			// A working directory with no parent leaves InstallationPath at the library's value.
			if (workingDirectory.Parent != null)
				AutoUpdater.InstallationPath = workingDirectory.Parent.FullName;

			return this;
		}

		private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
		{
			updateInfo = args;
			// The build number is the third part of the version, e.g. 4.0.1234 gives 1234. This is
			// the value the old-version warning compares.
			var buildNumber = new Version(updateInfo.CurrentVersion).Build;

			if (args.IsUpdateAvailable)
			{
				Info.IsUpdateAvailable = true;

				if (IsLicenseDoesNotAllowAutoUpdate)
				{
                    Log.Info("Your license was valid for updates for 12 months, and has expired for upgrades. You may continue to use the product, but for upgrades you would need to upgrade your license.");
					Info.AutoUpdateNotAllowedInfo = "Update to build #" + args.CurrentVersion + " is not allowed";
					return;
				}

				// When automatic updating is off, the user is also warned if the running build is
				// far enough behind.
				if (autoUpdateAllowed == false)
				{
					Log.InfoFormat("Found an update, show notification of build #{0}", args.CurrentVersion);

					OldVersion.ShowOldVersionWarning(buildNumber);
					Info.ApplyNewBuildInfo = string.Format(UpgradeToBuildText, buildNumber);
					return;
				}

				Info.ApplyNewBuildInfo = string.Format("Apply build #{0}", buildNumber);
			}
			else
			{
				Log.Info("There is no update available.");
			}
		}

		private void AutoUpdaterOnParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
		{
			var remoteData = args.RemoteData;
			// Everything from the first dash on is dropped, e.g. "1234-abc" becomes "1234". Text
			// that is still not a number leaves args.UpdateInfo unset.
			var dashIndex = remoteData.IndexOf("-", StringComparison.OrdinalIgnoreCase);

			if(dashIndex != -1)
				remoteData = remoteData.Substring(0, dashIndex);

			int remoteVersion;
			
			if (int.TryParse(remoteData, out remoteVersion) == false)
				return;


			var assemblyVersion = typeof(ProfilerAutoUpdate).Assembly.GetName().Version;
			// Combines the running assembly's major and minor parts with the remote build, e.g.
			// assembly 4.0 and remote 1234 give "4.0.1234". The download URL is the trimmed remote
			// text itself.
			args.UpdateInfo = new UpdateInfoEventArgs
			{
				CurrentVersion = new Version(assemblyVersion.Major, assemblyVersion.Minor, remoteVersion).ToString(3),
				DownloadURL = remoteData
			};
		}

		public void CheckForUpdates(bool forceAutoUpdate)
		{
			// Forcing also bypasses the skip for development builds below.
			autoUpdateAllowed = forceAutoUpdate || UserPreferencesHolder.UserSettings.AutoUpdate;

			if (!forceAutoUpdate && OldVersion.IsDevelopmentBuild)
				return;

			StartAutoUpdateTimer();
		}

		private void StartAutoUpdateTimer()
		{
			// The delay grows with failures: 0 ms on the first run, then 2, 4, 6 minutes and so
			// on, e.g. 6 minutes after three failed downloads.
			var time = ((2 * failuresNumber) * minute);

			// A period of -1 makes the timer fire once. The callback disposes the timer and clears
			// the field before it starts the check.
			timer = new Timer(state =>
			{
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}

				Log.InfoFormat("Checking for updates...");
				AutoUpdater.Start(Profile.Current.LatestVersionUrl);

			}, null, time, -1);
		}

		public void ApplyUpdates(bool relaunchApplication)
		{
			if (IsLicenseDoesNotAllowAutoUpdate)
				throw new LicenseUpgradeRequiredException("Could not apply update. Your license was valid for updates for 12 months, and has expired for upgrades. You may continue to use the product, but for upgrades you would need to upgrade your license.");

			if (updateInfo == null || !updateInfo.IsUpdateAvailable)
				return;

			var buildNumber = new Version(updateInfo.CurrentVersion).Build;
			Log.InfoFormat("Found an update, starting downloading build #{0}", buildNumber);

			Info.DownloadingNewBuildInfo = string.Format("Downloading build #{0}...", buildNumber);
			try
			{
				if (AutoUpdater.DownloadUpdate(updateInfo))
				{
					Info.DownloadingNewBuildInfo = null;
					if (relaunchApplication)
					{
						// Shutdown goes through the dispatcher so it runs on the UI thread,
						// whatever thread calls ApplyUpdates.
						Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
					}
				}
			}
			catch (Exception e)
			{
				Log.ErrorFormat("Error downloading updates: {0}", e);

				// Appends to the "Downloading build #..." text set above.
				Info.DownloadingNewBuildInfo += " failed.";

				// The post-increment lets failures 0 to 4 reschedule, which makes five retries.
				// The sixth failure shows the old-version warning instead.
				if (failuresNumber++ < 5)
					StartAutoUpdateTimer();
				else
					OldVersion.ShowOldVersionWarning(buildNumber);
			}
		}

		private static string GetUpdateDirectory()
		{
			return Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) ?? string.Empty, "AutoUpdate");
		}
	}
}
