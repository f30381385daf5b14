/*
 * Banner whose visibility follows its Exception property. Each change moves the template to the
 * Visible state for a non-null exception and to Hidden for null, with transitions, so it relies on
 * the template defining both states in the VisibilityStates group.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	[TemplateVisualState(Name = "Hidden", GroupName = "VisibilityStates")]
	[TemplateVisualState(Name = "Visible", GroupName = "VisibilityStates")]
	public class ExceptionMessage : ContentControl
	{
		public static DependencyProperty ExceptionProperty = DependencyProperty.Register(
			"Exception",
			typeof (Exception),
			typeof (ExceptionMessage),
			new PropertyMetadata(ExceptionPropertyChangedCallback)
			);

		public Exception Exception
		{
			get { return (Exception) GetValue(ExceptionProperty); }
			set { SetValue(ExceptionProperty, value); }
		}

		private static void ExceptionPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback runs only on a change, so a control whose Exception is never set keeps
			// the template's initial state.
			VisualStateHelper.GoToState(d as ExceptionMessage, true, e.NewValue != null? "Visible" : "Hidden");
		}
	}
}
