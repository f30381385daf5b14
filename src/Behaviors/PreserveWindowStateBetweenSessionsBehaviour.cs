/*
 * Saves a window's position, size and state as JSON in user settings when it closes, and restores
 * them when it opens. Full and compact layouts are kept separately, chosen by the WindowStyle
 * value. Changing WindowStyle saves the geometry under the old style and then applies the new one.
 * Restored geometry is pulled back onto a display when it would land off-screen.
 */
using HibernatingRhinos.Profiler.Client.Infrastructure.Monitors;
using HibernatingRhinos.Profiler.Client.Properties;
using Newtonsoft.Json;

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	using Settings = HibernatingRhinos.Profiler.Client.Properties.Settings;

	public class PreserveWindowStateBetweenSessionsBehaviour : Behavior<Window>
	{
		public static readonly DependencyProperty WindowStyleProperty =
			DependencyProperty.Register("WindowStyle", typeof(string), typeof(PreserveWindowStateBetweenSessionsBehaviour),
				new PropertyMetadata("", HandleWindowStyleChanged));

		public string WindowStyle
		{
			get { return (string)GetValue(WindowStyleProperty); }
			set { SetValue(WindowStyleProperty, value); }
		}

		static void HandleWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as PreserveWindowStateBetweenSessionsBehaviour).HandleWindowStyleChanged((string)e.OldValue, (string)e.NewValue);
		}

		void HandleWindowStyleChanged(string oldWindowStyle, string newWindowStyle)
		{
			// A style set before the behaviour is attached is applied by OnAttached.
			if (AssociatedObject == null)
				return;
			// Saving must come first, so the current geometry is stored under the old style before
			// the new style's geometry overwrites it.
			SaveWindowSettings(oldWindowStyle);

			ApplyWindowSettings(newWindowStyle);
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			if (AssociatedObject.Visibility == Visibility.Visible)
			{
				ApplyWindowSettings(WindowStyle);
			}
			else
			{
				// A window that is not yet visible gets its settings on Loaded instead.
				AssociatedObject.Loaded += (s, e) => ApplyWindowSettings(WindowStyle);
			}
			AssociatedObject.Closing += HandleClosing;
		}

		void HandleClosing(object sender, CancelEventArgs e)
		{
			SaveWindowSettings(WindowStyle);
		}

		void SaveWindowSettings(string windowStyle)
		{
			if (windowStyle == "")
				return;

			// "Full" writes to WindowSettings. Every other non-empty style writes to
			// CompactWindowSettings.
			if(windowStyle == "Full")
			{
				SaveWindowSettings(s => Settings.Default.WindowSettings = s);
				return;
			}
			
			SaveWindowSettings(s => Settings.Default.CompactWindowSettings = s);
		}

		void SaveWindowSettings(Action<string> saver)
		{
			var windowSettings = new UserWindowSettings()
			                     {
				                     Top = AssociatedObject.Top,
				                     Left = AssociatedObject.Left,
				                     WindowState = AssociatedObject.WindowState,
				                     Height = AssociatedObject.Height,
				                     Width = AssociatedObject.Width
			                     };
			saver(JsonConvert.SerializeObject(windowSettings));
			Settings.Default.Save();
		}

		void ApplyWindowSettings(string windowStyle)
		{
			UserWindowSettings settings;
			// Reading treats an empty style as "Full", while saving skips it entirely.
			if (windowStyle == "Full" || string.IsNullOrEmpty(windowStyle))
			{
				settings = UserWindowSettings.Load(Settings.Default.WindowSettings, 1024, 768, 730, 480);
			}
			else
			{
				settings = UserWindowSettings.Load(Settings.Default.CompactWindowSettings, 640, 300, 500, 300);
				// Always show the window in normal state if it's in a compact mode. Otherwise window displays in full screen.
				settings.WindowState = WindowState.Normal;
			}

			ApplyWindowSettings(settings);
		}

		void ApplyWindowSettings(UserWindowSettings settings)
		{
			var primaryDisplay = DisplayManager.Displays.FirstOrDefault(info => info.IsPrimary);

			var initialTop = settings.Top;
			// A saved top in the lower half of the primary display is moved up to a quarter of its
			// height. With a height of 1080, a top of 700 is above 540, so it becomes 270. A null
			// top compares as false and stays null.
			if (primaryDisplay != null && initialTop > primaryDisplay.Height / 2)
				initialTop = primaryDisplay.Height / 4;

			// A null top or left keeps the window's current coordinate.
			AssociatedObject.Top = initialTop.HasValue ? initialTop.Value : AssociatedObject.Top;
			AssociatedObject.Left = settings.Left ?? AssociatedObject.Left;
			AssociatedObject.MinHeight = settings.MinHeight;
			AssociatedObject.MinWidth = settings.MinWidth;
			AssociatedObject.WindowState = settings.WindowState;

			// If assigning the stored size throws, the window falls back to 1024 by 768.
			try
			{
				AssociatedObject.Height = settings.Height;
				AssociatedObject.Width = settings.Width;
			}
			catch
			{
				AssociatedObject.Height = 768;
				AssociatedObject.Width = 1024;
			}

			// If the window is not visible on any display, maximize it on the primary screen.
			var isWindowVisible = false;
			var windowRect = new Rect(AssociatedObject.Left, AssociatedObject.Top, AssociatedObject.Width, AssociatedObject.Height);

			// The primary display is checked first. The loop stops at the first display that
			// overlaps the window by any positive area.
			foreach (var displayInfo in DisplayManager.Displays.OrderByDescending(info => info.IsPrimary))
			{
				var rect = windowRect;
				// The display rectangle takes its origin from the work area and its size from the
				// full display dimensions.
				rect.Intersect(new Rect(displayInfo.WorkArea.Left, displayInfo.WorkArea.Top, displayInfo.Width, displayInfo.Height));

				if (rect.Height > 0 && rect.Width > 0)
				{
					isWindowVisible = true;
					break;
				}
			}

			// A window that overlaps no display is moved to the primary work area's corner and
			// maximised. Without a primary display, it is left where it is.
			if (isWindowVisible == false && primaryDisplay is not null)
			{
				AssociatedObject.Left = primaryDisplay.WorkArea.Left;
				AssociatedObject.Top = primaryDisplay.WorkArea.Top;
				AssociatedObject.WindowState = WindowState.Maximized;
			}
		}
	}
}
