/*
 * Opens modal dialogs through the ProfilerWindowManager resolved from IoC, and defines attached
 * properties that dialog views can set for maximising and sizing. Show<TModel> resolves the model
 * from IoC and passes it to Show(object). That method builds a settings dictionary, optionally
 * adds a template, and turns the window manager's result into a bool. ShowMessage wraps a title
 * and text in a MessageBoxModel and shows it the same way. The attached properties only store
 * values; nothing in this class reads them.
 */
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public static class Dialog
	{
		/// <summary>
		/// False by default, so a dialog is not maximisable unless its view sets this to true.
		/// </summary>
		public static readonly DependencyProperty EnableMaximiseProperty =
			DependencyProperty.RegisterAttached("EnableMaximise", typeof(bool), typeof(Dialog), new PropertyMetadata(false));
		public static bool GetEnableMaximise(DependencyObject obj)
		{
			return (bool)obj.GetValue(EnableMaximiseProperty);
		}
		public static void SetEnableMaximise(DependencyObject obj,bool value)
		{
			obj.SetValue(EnableMaximiseProperty, value);
		}

		/// <summary>
		/// TModel must be resolvable from the IoC container, and the resolved instance becomes the
		/// dialog's model.
		/// </summary>
		public static bool Show<TModel>(object context = null, bool windowWithFullLogo = false)
		{
			return Show(IoC.Get<TModel>(), context, windowWithFullLogo);
		}

		public static bool Show(object model, object context = null, bool windowWithFullLogo = false)
		{
			var windowManager = IoC.Get<ProfilerWindowManager>();
			var settings = new Dictionary<string, object>();
			if (windowWithFullLogo)
			{
				// The LicenseDialogTemplate application resource is passed under the key Template;
				// without the flag the dictionary stays empty.
				settings.Add("Template", Application.Current.Resources["LicenseDialogTemplate"]);
			}
			// Only a result equal to true counts as accepted; false or a null result both return
			// false.
			return windowManager.ShowDialog(model, context, settings) == true;
		}

		public static void ShowMessage(string title, string message)
		{
			Show(new MessageBoxModel(title, message));
		}

		#region Custom size

		/// <summary>
		/// The minimums default to 0, which sets no lower bound; Height and Width below default to
		/// NaN, the WPF value for a size that is not set.
		/// </summary>
		public static readonly DependencyProperty MinHeightProperty =
			DependencyProperty.RegisterAttached("MinHeight", typeof(double), typeof(Dialog), new PropertyMetadata(0.0));
		public static readonly DependencyProperty MinWidthProperty =
			DependencyProperty.RegisterAttached("MinWidth", typeof(double), typeof(Dialog), new PropertyMetadata(0.0));

		public static readonly DependencyProperty HeightProperty =
			DependencyProperty.RegisterAttached("Height", typeof(double), typeof(Dialog), new PropertyMetadata(double.NaN));
		public static readonly DependencyProperty WidthProperty =
			DependencyProperty.RegisterAttached("Width", typeof(double), typeof(Dialog), new PropertyMetadata(double.NaN));

		public static double GetHeight(DependencyObject obj)
		{
			return (double)obj.GetValue(HeightProperty);
		}
		public static void SetHeight(DependencyObject obj, double value)
		{
			obj.SetValue(HeightProperty, value);
		}
		public static double GetWidth(DependencyObject obj)
		{
			return (double)obj.GetValue(WidthProperty);
		}
		public static void SetWidth(DependencyObject obj, double value)
		{
			obj.SetValue(WidthProperty, value);
		}

		public static double GetMinHeight(DependencyObject obj)
		{
			return (double)obj.GetValue(MinHeightProperty);
		}
		public static void SetMinHeight(DependencyObject obj, double value)
		{
			obj.SetValue(MinHeightProperty, value);
		}
		public static double GetMinWidth(DependencyObject obj)
		{
			return (double)obj.GetValue(MinWidthProperty);
		}
		public static void SetMinWidth(DependencyObject obj, double value)
		{
			obj.SetValue(MinWidthProperty, value);
		}

		#endregion

	}
}
