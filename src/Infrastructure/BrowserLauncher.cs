/*
 * Opens an address in the user's browser; when that fails, the user is told with the caller's
 * message and the address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	public static class BrowserLauncher
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(BrowserLauncher));

		public static void Url(string url, string failedMessage)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception e)
			{
				Log.Warn(failedMessage + " " + url, e);
				MessageBox.Show(failedMessage + Environment.NewLine + url, Profile.CurrentProfileDisplayName, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
	}
}
