/*
 * Lets any element act as the title bar of a ChromelessWindow. Pressing the left button on it
 * drags the window, and a double click toggles the window state when maximising is enabled.
 */
using HibernatingRhinos.Profiler.Client.Controls;

using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	public class ActAsWindowTitleBarBehaviour : Behavior<FrameworkElement>
	{
		/// <summary>
		/// With no window assigned, presses on the element are ignored.
		/// </summary>
		public static readonly DependencyProperty WindowProperty
			= DependencyProperty.Register("Window", typeof(ChromelessWindow), typeof(ActAsWindowTitleBarBehaviour), new PropertyMetadata(null));

		public ChromelessWindow Window
		{
			get { return (ChromelessWindow) GetValue(WindowProperty); }
			set { SetValue(WindowProperty, value); }
		}

		public static readonly DependencyProperty EnableMaximiseProperty
			= DependencyProperty.Register("EnableMaximise", typeof(bool), typeof(ActAsWindowTitleBarBehaviour), new PropertyMetadata(false));

		public bool EnableMaximise
		{
			get { return (bool) GetValue(EnableMaximiseProperty); }
			set { SetValue(EnableMaximiseProperty, value); }
		}


		protected override void OnAttached()
		{
			base.OnAttached();

			// DragMove needs the left button to be held down, which is why it is started from the
			// button-down event.
			AssociatedObject.MouseLeftButtonDown += HandleLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.MouseLeftButtonDown -= HandleLeftButtonDown;
		}

		void HandleLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Window != null)
			{
				Window.DragMove();

				// ClickCount above one means a double click; it reaches this point only after
				// DragMove returns.
				if (e.ClickCount > 1 && EnableMaximise)
				{
					Window.ToggleWindowState();
				}
			}
		}
	}
}
