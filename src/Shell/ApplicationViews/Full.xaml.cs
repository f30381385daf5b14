/*
 * Code-behind for the full application view: once loaded, it passes the navigator's items to
 * NavigationManager, and its handlers minimise or close the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Shell.ApplicationViews
{
	public partial class Full : UserControl
	{
		public Full()
		{
			InitializeComponent();
			// Initialisation waits for Loaded so the Navigator's content is in place.
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var navigatorView = Navigator.Content as NavigatorView;
			NavigationManager.Initialize(this, navigatorView.Items);
		}

		private void Minimise(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).WindowState = WindowState.Minimized;
		}

		private void CloseWindow(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
		}
	}
}
