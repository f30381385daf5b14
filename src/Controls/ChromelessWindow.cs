/*
 * Window without the system's title bar and border; the view supplies its own title bar (see
 * ActAsWindowTitleBarBehaviour) and maximise button (see ToggleWindowStateBehaviour).
 */
using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class ChromelessWindow : Window
	{
		public ChromelessWindow()
		{
			WindowStyle = WindowStyle.None;
		}

		public void ToggleWindowState()
		{
			WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
		}
	}
}
