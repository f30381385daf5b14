/*
 * Installs process-wide handlers for unhandled exceptions and sends each one down a single
 * reporting path. The static constructor hooks the AppDomain event. When a WPF application already
 * exists, it also hooks the dispatcher event and marks those exceptions handled so the app keeps
 * running. UnhandledException handles a known overflow case on its own and then exits. Otherwise
 * it tags the exception so it is reported once, skips null references from virtualizing panels,
 * asks the user, collects an email address, sends the report and exits.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.ErrorReporting;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Settings;

namespace HibernatingRhinos.Profiler.Client
{
	public class HandleUnhandledExceptions : BootstrapperBase
	{
		/// <summary>
		/// Serves as both key and value in Exception.Data; a private object cannot collide with
		/// keys that other code puts there.
		/// </summary>
		private static readonly object ErrorReportedKey = new object();
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(HandleUnhandledExceptions));

		static HandleUnhandledExceptions()
		{
			AppDomain.CurrentDomain.UnhandledException += (sender, args) => UnhandledException((Exception) args.ExceptionObject);

			if (Application.Current != null)
			{
				Application.Current.DispatcherUnhandledException += (sender, args) =>
				{
					UnhandledException(args.Exception);

					args.Handled = true;
				};
			}
		}

		public HandleUnhandledExceptions() : base(true)
		{
		}

		private static void UnhandledException(Exception exceptionObject)
		{
			try
			{
				if (HandleUltraMonError(exceptionObject))
				{
					Environment.Exit(1);
				}
				// Stops a second report when the same exception object arrives again, for example
				// through both the dispatcher and the AppDomain handler.
				if (exceptionObject.Data.Contains(ErrorReportedKey))
					return;

				exceptionObject.Data.Add(ErrorReportedKey, ErrorReportedKey);

				Log.Fatal("Unhandled exception ruthlessly killed application", exceptionObject);
				var message = "Unhandled exception occurred: " + Environment.NewLine + exceptionObject.Message + Environment.NewLine +
				              "Report error to support?";
                // This check comes after logging, so these exceptions are still written to the log
                // but get no dialog.
                if (exceptionObject is NullReferenceException && exceptionObject.StackTrace.Contains("VirtualizingStackPanel"))
                {
                    return;// those errors are usually ignorable
                }
                if (exceptionObject.InnerException != null && 
                    exceptionObject.InnerException is NullReferenceException && 
                    exceptionObject.InnerException.StackTrace.Contains("VirtualizingStackPanel"))
                {
                    return;// those errors are usually ignorable
                }
				if (MessageBox.Show(message, Profile.CurrentProfileDisplayName + ": Unhandled exception",
								MessageBoxButton.YesNo) == MessageBoxResult.No)
					return;

				var model = new ReportingUserInfoModel
				{
					DisplayName = Profile.CurrentProfileDisplayName + ": Unhandled exception",
					Email =
					{
						InitialValue = UserPreferencesHolder.UserSettings.EmailAddress ?? ""
					}
				};
				// A false result ends here without sending anything or exiting.
				if (Dialog.Show(model, null, false) == false)
					return;

				// Only a validated address is saved, and the next report then starts with it
				// prefilled from the settings.
				if (model.Email.ValidatedValue != null)
				{
					UserPreferencesHolder.UserSettings.EmailAddress = model.Email.ValidatedValue;
					UserPreferencesHolder.Save();
				}

				var reportID = new ErrorReporter().ReportError(UserPreferencesHolder.UserSettings, exceptionObject.ToString());

				MessageBox.Show("Successfully reported unhandled exception: " + reportID);
				Environment.Exit(1);
			}
			catch (Exception e)
			{
				// Any failure while reporting lands here, including one from the dialogs. The
				// original exception text is shown and the process is not exited.
				MessageBox.Show("Failed to report unhandled exception: " + Environment.NewLine + exceptionObject +
				                Environment.NewLine + "Could not report the exception because: " + e.Message);
			}
		}

		/// <summary>
		/// Returns true only when some running process name starts with the checked prefix and the
		/// exception, or its direct inner exception, is an OverflowException. The user is then
		/// told, and the caller exits without sending a report.
		/// </summary>
		private static bool HandleUltraMonError(Exception exception)
		{
			bool ultraMonFound = Process.GetProcesses()
				.Where(process => process.ProcessName.StartsWith("UltraMon"))
				.Any();

			bool exceptionIsUltraMonError = exception is OverflowException || exception.InnerException is OverflowException;

			if (ultraMonFound && exceptionIsUltraMonError)
			{
				Log.Error("UltraMon handled exception", exception);
				MessageBox.Show("An error occurred in " + Profile.CurrentProfileDisplayName + " which is known to be caused by using UltraMon on your computer." + Environment.NewLine + "Please follow the instructions in the following URL in order to solve this issue: " + Profile.Current.GetLearnTopic("faq", "UltraMon"));
				return true;
			}
			return false;
		}
	}
}
