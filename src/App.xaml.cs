using System.Windows;

namespace HibernatingRhinos.Profiler.Client
{
	/// <summary>
	/// The WPF application of the GUI start. The bootstrapper it creates builds the container and
	/// shows the main window when the application starts.
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			new ProfilerBootstrapper().Initialize();
		}
	}
}
