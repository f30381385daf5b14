/*
 * A trigger action that selects all text in its target TextBox, either on every firing or, with
 * FirstTimeOnly, only on the first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace HibernatingRhinos.Profiler.Client.Actions
{
    internal class SelectAllAction : TargetedTriggerAction<TextBox>
    {
        bool _hasTriggered;

        public bool FirstTimeOnly { get; set; }

        protected override void Invoke(object parameter)
        {
            if (Target == null || _hasTriggered)
                return;

            // The selection is queued on the dispatcher at DataBind priority rather than run now,
            // so it happens only after the current event handling returns.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Target.SelectAll();
            }), DispatcherPriority.DataBind);

            // The flag is set when the selection is queued, not when it actually runs.
            if (FirstTimeOnly)
                _hasTriggered = true;
        }
    }
}
