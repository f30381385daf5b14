/*
 * Trigger for Caliburn's "[Key ...]" messages: invokes its actions when the element gets a key
 * down with the given key while exactly the given modifiers are held.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
    public class KeyTrigger : TriggerBase<UIElement>
    {
        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += HandleKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= HandleKeyDown;
            base.OnDetaching();
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the pressed key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key && Keyboard.Modifiers == Modifiers)
                InvokeActions(e);
        }
    }
}
