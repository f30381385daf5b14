/*
 * Creates and positions windows for Caliburn.Micro view models, and runs dialog display on the UI
 * thread. EnsureWindow either wraps a bare view in a new window or reuses a view that is already a
 * Window. For a new window it centres on the inferred owner, or on the screen when there is none.
 * A dialog view gets a DialogWindow whose size, resizability and minimum size come from the Dialog
 * attached properties set on the view.
 */
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Controls;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
	public class ProfilerWindowManager : WindowManager
	{
		protected override Window EnsureWindow(object model, object view, bool isDialog)
		{
			Window window = view as Window;
			if (window == null)
			{
				// Only a window created here is marked as generated and has its startup location
				// chosen; a view that is already a Window keeps its own placement.
				window = CreateWindowInstance(view, isDialog);
				window.SetValue(View.IsGeneratedProperty, true);
				if (InferOwnerOf(window) is { } owner)
				{
					window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					window.Owner = owner;
				}
				else
				{
					window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				}
			}
			else
			{
				// An existing Window gets an owner only when shown as a dialog, so non-dialog
				// windows stay independent.
				if (InferOwnerOf(window) is { } owner && isDialog)
				{
					window.Owner = owner;
				}
			}

			return window;
		}

		static Window CreateWindowInstance(object view, bool isDialog)
		{
			if (isDialog == false)
			{
				return new Window
				       {
					       Content = view,
					       SizeToContent = SizeToContent.WidthAndHeight
				       };
			}

			// A dialog view must be a DependencyObject, because the cast throws otherwise.
			DependencyObject d = (DependencyObject)view;
			var window = new DialogWindow
			             {
				             Content = view,
				             SizeToContent =  Dialog.GetEnableMaximise(d) ? SizeToContent.Manual : SizeToContent.WidthAndHeight,
				             ResizeMode =  Dialog.GetEnableMaximise(d) ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize
			             };
			// NaN means the view set no explicit dialog width, so the window keeps whatever size
			// SizeToContent gives it.
			if(double.IsNaN(Dialog.GetWidth(d)) == false)
				window.Width = Dialog.GetWidth(d);
			if(double.IsNaN(Dialog.GetHeight(d)) == false)
				window.Height = Dialog.GetHeight(d);
			window.SetBinding(Window.TitleProperty, "DisplayName");
			// These bindings use the view as their source, so later changes to the view's Dialog
			// properties reach the open window.
			window.SetBinding(DialogWindow.CanMaximiseProperty, new System.Windows.Data.Binding{Path = new PropertyPath(Dialog.EnableMaximiseProperty),Source = view});
			window.SetBinding(FrameworkElement.MinWidthProperty, new System.Windows.Data.Binding{Path = new PropertyPath(Dialog.MinWidthProperty),Source = view});
			window.SetBinding(FrameworkElement.MinHeightProperty, new System.Windows.Data.Binding{Path = new PropertyPath(Dialog.MinHeightProperty),Source = view});
			return window;
		}
		
		public bool? ShowFileDialog(Microsoft.Win32.FileDialog dialog)
		{
			return dialog.ShowDialog(InferOwnerOf(null));
		}

		public override bool? ShowDialog(object rootModel, object context = null, System.Collections.Generic.IDictionary<string, object> settings = null)
		{
			bool? dialogResult = default;
			// The result is read after OnUIThread returns, so this relies on the delegate having
			// finished by then.
			Execute.OnUIThread(() =>
			                   {
				                   dialogResult = base.ShowDialog(rootModel, context, settings);
			                   });
			return dialogResult;
		}
	}
}
