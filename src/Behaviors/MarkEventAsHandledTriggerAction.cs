/*
 * Marks the triggering routed event as handled, so ordinary handlers further along the route skip
 * it.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	class MarkEventAsHandledTriggerAction : TriggerAction<FrameworkElement>
	{
		protected override void Invoke(object parameter)
		{
			if (parameter is RoutedEventArgs args)
				args.Handled = true;
		}
	}
}
