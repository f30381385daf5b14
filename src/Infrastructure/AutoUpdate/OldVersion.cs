/*
 * Warns the user when the running build lags the latest published build and offers to open the
 * download page. The current build number is read from BuildInfo. A private development build
 * counts as one behind the latest, so it never triggers the warning. A gap of 10 to 25 builds gets
 * one message, and a gap of more than 25 gets a message that also says old versions get no
 * support. The chosen text is translated for the current profile before the Yes/No box is shown.
 */
using System;
using System.Windows;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.AutoUpdate
{
	public static class OldVersion
	{
		public const string PrivateBuild = "PRIVATE-BUILD";

		public static void ShowOldVersionWarning(int latestBuild)
		{
			int currentBuild;
			if (TryGetCurrentBuildNumber(latestBuild, out currentBuild) == false)
				return;

			// Example: latest 120 and current 105 give an offset of 15, so the first message is
			// shown; current 90 gives 30, so the second message is shown.
			var message = GetWarningMessage(latestBuild - currentBuild);
			if (message == null)
				return;

		    message = ProfileExtensions.Translate(Profile.Current, message, true);

		    AskIfUserWantsToUpgrade(message);
		}

		/// <summary>
		/// The warning for a build that lags the latest by versionOffset builds, still with its
		/// [[profile]] tokens; null when it lags by fewer than 10.
		/// </summary>
		public static string GetWarningMessage(int versionOffset)
		{
			if (versionOffset < 10)
				return null;

			var message = "Your [[profile]] Profiler version is too old, you need to download the new version to continue with [[profile]] Profiler.";
			message += Environment.NewLine;
			message += "Do you want to go to the [[profile]] Profiler download page?";

			if (versionOffset > 25)
			{
				message = "Your [[profile]] Profiler version is too old, you need to download the new version to continue with [[profile]] Profiler.";
				message += Environment.NewLine;
                message += "You can continue using this version of the [[profile]] Profiler, but there is no support provided for old versions.";
                message += Environment.NewLine;
                message += "Do you want to go to the [[profile]] Profiler download page?";
			}

			return message;
		}

		public static bool IsDevelopmentBuild
		{
			get { return BuildInfo.GetCurrentBuild().Trim() == PrivateBuild; }
		}

		public static bool TryGetCurrentBuildNumber(int latestBuild, out int currentBuild)
		{
			var current = BuildInfo.GetCurrentBuild().Trim();

			// A private build is mapped to latestBuild - 1, so its offset is 1 and no warning is
			// shown. A build string that does not parse makes the caller skip the warning.
			if(current == PrivateBuild)
				current = (latestBuild - 1).ToString();

			if (int.TryParse(current, out currentBuild) == false)
				return false;

			return true;
		}

		private static void AskIfUserWantsToUpgrade(string message)
		{
            string title = ProfileExtensions.Translate(Profile.Current, "[[profile]] Profiler is too old, please update the profiler...", true);

		    if (MessageBox.Show(message, title,
		                        MessageBoxButton.YesNo, MessageBoxImage.Hand) != MessageBoxResult.Yes)
				return;

			BrowserLauncher.Url(Profile.Current.DownloadUrl, "Unable to open browser for application update.");
		}
	}
}
