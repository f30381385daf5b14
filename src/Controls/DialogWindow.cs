/*
 * Window for modal dialogs that stays out of the taskbar, centres on its owner and answers Escape
 * with a false dialog result; CanMaximise defaults to false.
 */
using System.Windows;
using System.Windows.Input;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class DialogWindow : ChromelessWindow
	{
		public static readonly DependencyProperty CanMaximiseProperty =
			DependencyProperty.Register("CanMaximise", typeof (bool), typeof (DialogWindow), new PropertyMetadata(false));

		static DialogWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
		}


		public bool CanMaximise
		{
			get { return (bool)GetValue(CanMaximiseProperty); }
			set { SetValue(CanMaximiseProperty, value); }
		}
		public DialogWindow()
		{
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			KeyDown += (sender, e) =>
			{
				// Setting DialogResult also closes the window, which works only for a window
				// opened with ShowDialog.
				if (e.Key == Key.Escape)
					DialogResult = false;
			};
		}
	}
}
