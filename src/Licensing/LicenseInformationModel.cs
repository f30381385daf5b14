/*
 * The program's licence: the menu shows it, and a dialog of it asks for a licence when none is
 * valid. ConfirmLicense accepts a licence that the validator accepts, or, in the GUI, a running
 * initial trial (whose timer then starts). Otherwise the GUI asks the user to pick a licence file or
 * to request a trial; command-line mode just fails. A licence file is accepted only if the
 * validator accepts it, and is then copied to the default licence path.
 */
using System;
using System.IO;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Services;
using Microsoft.Win32;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
	public class LicenseInformationModel : ProfilerScreen
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LicenseInformationModel));
		private string message;
		private bool requestTrialExtend;

		public LicenseInformationModel()
		{
			DisplayName = Profile.CurrentProfileDisplayName + " license";
		}

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				NotifyOfPropertyChange(() => Message);
			}
		}

		public bool ConfirmLicense(bool interactive)
		{
			try
			{
				// The public key is an embedded resource; a missing one throws here, so no licence
				// is accepted without it.
				new ProfilerLicenseValidator(LicensingDescription.PublicKey, LicensingDescription.GetLocalLicenseFile()).AssertValidLicense();
				Message = "Licensed";
				return true;
			}
			catch (Exception e)
			{
				Log.Warn("No valid license", e);
				Message = "Not licensed: " + e.Message;
			}

			if (interactive == false)
				return false;

			if (InitialTrialService.IsInInitialTrialMode())
			{
				Message = "Trial";
				InitialTrialService.StartTrialBackgroundTimer();
				return true;
			}

			return PromptUserForLicenseFile(Profile.CurrentProfileDisplayName + " requires a valid license.", InitialTrialService.GetTrialTicket().HasValue, true);
		}

		/// <summary>
		/// Shows the licence dialog on the UI thread, from any thread. The trial it offers asks for
		/// an extension when requestTrialExtend is set. Returns whether a licence or a trial was
		/// taken; otherwise, with shutdownOnCancel, the application shuts down.
		/// </summary>
		public static bool PromptUserForLicenseFile(string message, bool requestTrialExtend, bool shutdownOnCancel)
		{
			var accepted = false;
			Execute.OnUIThread(() =>
			{
				var model = new LicenseInformationModel { Message = message, requestTrialExtend = requestTrialExtend };
				accepted = Dialog.Show(model, null, true);
				if (accepted == false && shutdownOnCancel)
					Application.Current.Shutdown();
			});
			return accepted;
		}

		public void BrowseForLicense()
		{
			var dialog = new OpenFileDialog { Filter = "License file (*.xml)|*.xml" };
			if (IoC.Get<ProfilerWindowManager>().ShowFileDialog(dialog) != true)
				return;
			try
			{
				new ProfilerLicenseValidator(LicensingDescription.PublicKey, dialog.FileName).AssertValidLicense();
				Directory.CreateDirectory(Path.GetDirectoryName(LicensingDescription.DefaultLicenseFile));
				File.Copy(dialog.FileName, LicensingDescription.DefaultLicenseFile, true);
				Message = "Licensed";
				TryClose(true);
			}
			catch (Exception e)
			{
				Log.Warn("Refused the license " + dialog.FileName, e);
				Message = "The license was not accepted: " + e.Message;
			}
		}

		public void RequestTrial()
		{
			var registration = new LicenseTrialRegistrationModel(IoC.Get<IWindowManager>()) { IsRequestTrialExtend = requestTrialExtend };
			registration.OnAdditionalMessage += (text, extended) => Message = text;
			Dialog.Show(registration);
			// Sending the request starts the initial trial once, when no trial ticket exists yet.
			if (InitialTrialService.IsInInitialTrialMode())
				TryClose(true);
		}
	}
}
