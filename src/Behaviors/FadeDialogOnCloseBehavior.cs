/*
 * Fades a window out before it closes. The first Closing event is cancelled, and its DialogResult
 * is kept. Opacity then animates to zero over 200 ms, and when the storyboard completes the window
 * is closed again. That second close passes through because finalClose is now set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	public class FadeDialogOnCloseBehavior : Behavior<FrameworkElement>
	{
		/// <summary>
		/// Set once the fade has finished and never reset. After that, every later close goes
		/// straight through without fading.
		/// </summary>
		bool finalClose;
		/// <summary>
		/// The DialogResult captured when the close was first requested, so the second close can
		/// report the same result.
		/// </summary>
		bool? dialogResult;

		public static readonly DependencyProperty WindowProperty =
			DependencyProperty.Register("Window", typeof(Window), typeof(FadeDialogOnCloseBehavior),
				new PropertyMetadata(WindowChanged));

		public Window Window
		{
			get
			{
				return (Window)GetValue(WindowProperty);
			}
			set
			{
				SetValue(WindowProperty, value);
			}
		}

		static void WindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = (FadeDialogOnCloseBehavior)d;
			// The handler moves from the old window to the new one, so a replaced window never
			// keeps fading through this behaviour.
			behavior.DetachFromWindow((Window)e.OldValue);
			behavior.AttachToWindow((Window)e.NewValue);
		}

		void AttachToWindow(Window window)
		{
			if (window != null)
				window.Closing += HandleClosing;
		}

		void DetachFromWindow(Window window)
		{
			if (window != null)
				window.Closing -= HandleClosing;
		}

		void HandleClosing(object sender, CancelEventArgs e)
		{
			// A close that another handler has already cancelled is left alone and does not fade.
			if (e.Cancel == false && finalClose == false)
			{
				dialogResult = Window.DialogResult;
				FadeOut();
				e.Cancel = true;
			}
		}

		void FadeOut()
		{
			DoubleAnimation opacityAnimation = new DoubleAnimation
			                                   {
				                                   To = 0,
				                                   Duration = new Duration(TimeSpan.FromMilliseconds(200))
			                                   };

			Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
			Storyboard.SetTarget(opacityAnimation, Window);

			var storyboard = new Storyboard
			{
				Children = { opacityAnimation }
			};

			storyboard.Completed += (obj, args) =>
			                        {
				                        finalClose = true;

				                        // We can only reassign the DialogResult property if it is showing _as_ a modal dialog
				                        if (dialogResult.HasValue &&
				                            PresentationSource.FromVisual(Window) != null)
					                        Window.DialogResult = dialogResult;
				                        else
					                        Window.Close();
			                        };

			storyboard.Begin();
		}

	}
}
