/*
 * Runs the profiler without a GUI: inside a temporary container it starts the backend bridge and
 * application model and checks the license. It then either replays a saved capture file or listens
 * on a port until a shutdown notification arrives. Once the bridge has handled every message, the
 * collected reports are exported once per requested format. Returns 0 on success and -5 when the
 * license is rejected.
 */
using System;
using System.IO;
using System.Threading;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Services;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Shell;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	public class CommandLineCommand : IStartupCommand
	{
		private readonly int port;
		private readonly string file;
		private readonly string inputFile;
		private readonly string licensePath;
		private readonly ReportFormat[] formats;
		private BackendBridge bridge;
		/// <summary>
		/// Blocks Execute in listening mode until HandleShutdownAndOutputReport sets it.
		/// </summary>
		private ManualResetEvent waitUntilToldToShutDown;
		private Guid stopListeningId;

		public CommandLineCommand(int port, string file, string inputFile, string licensePath, ReportFormat[] formats)
		{
			if (file == null)
			{
				throw new ArgumentNullException("file");
			}
			this.port = port;
			this.file = file;
			this.inputFile = inputFile;
			this.licensePath = licensePath;
			this.formats = formats;
		}

		public int Execute()
		{
			// The container must exist before any IoC.Get call, since IoC resolves through it.
			using (new IoC2())
			{
				bridge = IoC.Get<BackendBridge>();
				bridge.Configuration = UserPreferencesHolder.UserSettings.Configuration;
				using (bridge)
				{
					bridge.Initialize();
					var applicationModel = IoC.Get<ApplicationModel>();
					applicationModel.Start();
					var export = new ExportModel(applicationModel.Navigator.Reports.Items, applicationModel.Navigator.Sessions, applicationModel.TrackingService);
					if (!string.IsNullOrWhiteSpace(licensePath))
					{
						// Set before ConfirmLicense below so the custom path is the one checked.
						LicensingDescription.CustomLicensePath = licensePath;
					}
					if (applicationModel.LicenseInfo.ConfirmLicense(false) == false)
					{
						StartupParser.WriteLineToConsole("Invalid license, cannot start profiling");
						StartupParser.FreeConsoleIfNeeded();
						return -5;
					}
					waitUntilToldToShutDown = new ManualResetEvent(false);

					if (!string.IsNullOrEmpty(inputFile))
					{
						StartupParser.WriteLineToConsole("Started to read: " + inputFile);
						var token = bridge.StartLoadFromFile(inputFile);
						while (true)
						{
							// Polls every 150 ms, rewriting one console line with the
							// loaded-message count; if loading fails the error is printed and the
							// export below still runs.
							var loadFileStatus = bridge.GetLoadFileStatus(token);
							if (loadFileStatus.Complete == false)
							{
								StartupParser.WriteToConsole(string.Format("\rProgress: {0}", loadFileStatus.NumberOfLoadedMessages));
								Thread.Sleep(150);
								continue;
							}
							if (loadFileStatus.ExceptionMessage == null)
							{
								break;
							}
							StartupParser.WriteLineToConsole(loadFileStatus.ExceptionMessage);
							break;

						}
					}
					else
					{
						stopListeningId = bridge.Start(port, StartupParser.CurrentArguments.ContextFile);
						bridge.Notifications.ShutdownAndOutputReport += HandleShutdownAndOutputReport;
						StartupParser.WriteLineToConsole("Started to listen to profiling events");
						StartupParser.FreeConsoleIfNeeded();
						waitUntilToldToShutDown.WaitOne();
					}
					// Waits until the bridge has processed every queued message and the model has
					// taken its notifications, so the reports include the end of the capture.
					bridge.EventsObserver.WaitForAllMessages(null);
					applicationModel.ProcessNotificationsFromBackend();
					foreach (var format in formats)
					{
						var currentOutputFile = file ?? "";
						// With one format the path is used as given; with several, each gets a dot
						// and the lowercased format name appended so the outputs stay separate.
						if (formats.Length > 1)
						{
							currentOutputFile += "." + format.ToString().ToLower();
						}

						// The target is replaced only after the export into the temporary file has
						// completed.
						var tmpOutput = currentOutputFile + ".~tmp";
						using (var writeStream = File.Create(tmpOutput))
						{
							export.Execute(writeStream, format);
						}
						File.Delete(currentOutputFile);
						File.Move(tmpOutput, currentOutputFile);

					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Raised by the bridge in listening mode; stops the listener and lets Execute go on to the
		/// export.
		/// </summary>
		private void HandleShutdownAndOutputReport()
		{
			bridge.DisposeOf(stopListeningId);
			waitUntilToldToShutDown.Set();
		}

	}
}
