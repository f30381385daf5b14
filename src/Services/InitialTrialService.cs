/*
 * Runs a trial of up to 15 minutes before a license is required. StartTrial writes a ticket file
 * under local application data, but only once. The trial's start time is stored inside a GUID kept
 * in an alternate data stream of that file. A background timer checks every minute whether the
 * window is still open. Once it closes, the user is asked for a license file, and the main window
 * is closed if none is given.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Licensing;
using HibernatingRhinos.Profiler.Client.Util;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public static class InitialTrialService
	{
		private const int InitialTrialTimeInMinutes = 15;

		private static Timer timer;

		public static void StartTrial(string fullName, string email, string company)
		{
			if(CreateTrialTicket(fullName, email, company))
				StartTrialBackgroundTimer();
		}

		public static void StartTrialBackgroundTimer()
		{
			// Only one timer runs; later calls are ignored while it exists.
			if (timer != null)
				return;

			timer = new Timer(state =>
			{
				ValidateThatUserInTrialTime();
			});
			// The first check runs 10 seconds after start, then one runs each minute.
			timer.Change(TimeSpan.FromSeconds(10), TimeSpan.FromMinutes(1));
		}

		private static void ValidateThatUserInTrialTime()
		{
			if (IsInInitialTrialMode() == false)
			{
				// The timer is stopped before the prompt, which waits for the user, so later ticks
				// cannot prompt again.
				timer.Dispose();
				timer = null;

				if (LicenseInformationModel.PromptUserForLicenseFile(Profile.CurrentProfileDisplayName + " requires a valid license. If you requested a trial, please check your email for a trial license.", true, false) == false)
				{
					Execute.OnUIThread(() => Application.Current.MainWindow.Close());
				}
			}
		}

		private static bool CreateTrialTicket(string fullName, string email, string company)
		{
			// A ticket already exists, so the trial is not restarted and no timer is started.
			if (GetTrialTicket().HasValue)
				return false;

			var currentDateTimeInBinary = DateTime.Now.ToBinary(); //8 bytes

			var guidBytes = Guid.NewGuid().ToByteArray(); //16 bytes
			// Bytes 8 to 15 of a random GUID are overwritten with the binary DateTime, so
			// IsInInitialTrialMode can read the start time back from the same offset.
			Array.Copy(BitConverter.GetBytes(currentDateTimeInBinary), 0, guidBytes, 8, 8);

			var filePath = GetTrialTicketFilePath();
			File.WriteAllText(filePath, string.Format("FullName={0}; Email={1}; Company={2};", fullName, email, company));
			AlternativeDataStreamFileUtil.Write(guidBytes, filePath, "md5-signature");
			return true;

		}

		public static Guid? GetTrialTicket()
		{
			var filePath = GetTrialTicketFilePath();
			try
			{
				// Any failure reading the stream, or a byte count that the Guid constructor
				// rejects, yields null.
				return new Guid(AlternativeDataStreamFileUtil.ReadBytes(filePath, "md5-signature"));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string GetTrialTicketText()
		{
			var filePath = GetTrialTicketFilePath();

			try
			{
				return File.ReadAllText(filePath);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static bool IsInInitialTrialMode()
		{
			if (File.Exists(GetTrialTicketFilePath()) == false)
				return false;

			var guid = GetTrialTicket();
			if (guid == null)
				return false;
			var datetimeFromGuid = DateTime.FromBinary(BitConverter.ToInt64(guid.Value.ToByteArray(), 8));

			// A start time of MinValue ends the trial.
			if (datetimeFromGuid == DateTime.MinValue)
				return false;

			var timeSpan = DateTime.Now - datetimeFromGuid;

			// A start time in the future, such as after a clock change, ends the trial, and so
			// does one more than 15 minutes old.
			if (timeSpan.TotalMinutes > InitialTrialTimeInMinutes || timeSpan.TotalMinutes < 0)
				return false;

			return true;
		}

		private static string GetTrialTicketFilePath()
		{
			return Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				Path.Combine(Profile.CurrentProfileDisplayName, "TrialTicket"));
		}
	}
}
