/*
 * Starts the Silverlight user interface and the out-of-process client service behind it, returning
 * 0 on normal completion and 1 on failure. The interface is opened asynchronously, while the
 * service is initialised and started on the current thread under a tray icon. Any failure during
 * start-up is logged, shown in a message box, and closes the interface window.
 */
using System;
using System.Diagnostics;
using HibernatingRhinos.Profiler.Client.Host;
using log4net;
using System.Windows.Forms;
using HibernatingRhinos.Profiler.Client.Host.Startup;

namespace HibernatingRhinos.Profiler.Client.Startup
{
	public class SilverlightGuiCommand : IStartupCommand
	{
		private readonly ILog log = LogManager.GetLogger(typeof(SilverlightGuiCommand));

		public int Execute()
		{
			SilverlightLauncher silverlightLauncher = new SilverlightLauncher();
			silverlightLauncher.EnsureSilverlightInstalled();

			silverlightLauncher.OpenSilverlightInterface()
				.ContinueWith(task =>
				{
					// A null result means no process was handed back, so there is nothing to
					// watch.
					if (task.Result == null)
					{
						return;
					}

					task.Result.EnableRaisingEvents = true;
					// Ends this process when the interface process exits.
					task.Result.Exited += (sender, args) => Environment.Exit(0);
				});

			try
			{

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				OutOfProcessClientService outOfProcessClient = new OutOfProcessClientService();
				outOfProcessClient.Initialize();

				using (var trayIcon = new TrayIcon())
				{
					// Closing from the tray icon closes the client service.
					trayIcon.OnClose += outOfProcessClient.Close;
					trayIcon.Display();

					outOfProcessClient.StartWithOutOfProcessListener(StartupParser.CurrentArguments.ContextFile);
				}
			}
			catch (System.TypeLoadException typeLoadException)
			{
                // A TypeLoadException is treated as a sign that .NET 4.5 is missing; this catch
                // must stay ahead of the general one to be reached.
                log.Error(".NET Framework 4.5 is required. Please install it.", typeLoadException);

				log.Debug("Got TypeLoadException. Tried to load " + typeLoadException.TypeName);
				MessageBox.Show(@"Please install .NET 4.5 on this machine in order to run the profiler.", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				CloseTheSilverlightInterface();

				return 1;
			}
			catch (Exception e)
			{
				log.Error(@"An error occurred while starting the backend client service. Please send us the log.txt file to support@vendor.example", e);
				MessageBox.Show(e.ToString(), @"Error in the profiler", MessageBoxButtons.OK, MessageBoxIcon.Error);

				CloseTheSilverlightInterface();

				return 1;
			}

			return 0;
		}

		static void CloseTheSilverlightInterface()
		{
			var pointer = SilverlightLauncher.GetSilverlightGuiHandle();

			// A zero handle means no interface window was found, so nothing is closed.
			if (pointer != IntPtr.Zero)
			{
				Win32.CloseWindow(pointer);
			}
		}
	}
}
