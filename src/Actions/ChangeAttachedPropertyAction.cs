/*
 * A trigger action that, when fired, sets a chosen dependency property on its target, either by
 * attaching a binding or by assigning a fixed value. Property and Value are dependency properties,
 * so they can themselves be bound in XAML. Binding is a plain CLR property.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Actions
{
    public class ChangeAttachedPropertyAction : TargetedTriggerAction<DependencyObject>
    {
        public DependencyProperty Property
        {
            get { return (DependencyProperty)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(ChangeAttachedPropertyAction), new PropertyMetadata(null));
        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register("Property", typeof(DependencyProperty), typeof(ChangeAttachedPropertyAction), new PropertyMetadata(null));


        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public BindingBase Binding { get; set; }

        protected override void Invoke(object parameter)
        {
            // With no property chosen, the action does nothing.
            if (Property == null)
                return;

            if (Binding != null)
            {
                // A set Binding takes precedence, and Value is then ignored.
                BindingOperations.SetBinding(Target, Property, Binding);

                return;
            }

            // Clearing first removes a binding left by an earlier invoke, so Value is stored on
            // the target itself rather than being handled through that binding.
            BindingOperations.ClearBinding(Target, Property);
            Target.SetValue(Property, Value);
        }
    }
}
