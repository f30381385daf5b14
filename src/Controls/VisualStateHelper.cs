/*
 * Moves a control to a visual state of its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	internal static class VisualStateHelper
	{
		public static void GoToState(Control control, bool useTransitions, string stateName)
		{
			VisualStateManager.GoToState(control, stateName, useTransitions);
		}
	}
}
