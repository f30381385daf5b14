/*
 * A trigger action that moves keyboard focus to its target element, either each time it fires or,
 * with FirstTimeOnly, only the first time.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Actions
{
	internal class SetFocusAction : TargetedTriggerAction<FrameworkElement>
	{
		bool _hasTriggered;

		public bool FirstTimeOnly { get; set; }

		protected override void Invoke(object parameter)
		{
			if (Target == null || _hasTriggered)
				return;

			Target.Focus();

			if (FirstTimeOnly)
				_hasTriggered = true;
		}
	}
}
