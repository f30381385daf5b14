/*
 * Ties a Button to a ChromelessWindow. The button is visible only while the window's CanMaximise
 * is true, and clicking it calls ToggleWindowState. OnAttached sets up the visibility binding and
 * the click handler, and OnDetaching removes both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using HibernatingRhinos.Profiler.Client.Controls;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
    /// <summary>
    /// Generic Behaviour to associate a Button with a ChromelessWindow
    /// </summary>
    public class ToggleWindowStateBehaviour : Behavior<Button> 
    {
        public ChromelessWindow Window
        {
            get { return (ChromelessWindow)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }

        public static readonly DependencyProperty WindowProperty =
            DependencyProperty.Register("Window", typeof(ChromelessWindow), typeof(ToggleWindowStateBehaviour), new PropertyMetadata(null));

        protected override void OnAttached()
        {
            base.OnAttached();

            // Binding the path Window.CanMaximise with this behavior as Source makes visibility
            // re-evaluate when Window is replaced. The converter maps false to Collapsed, and a
            // null Window leaves the binding without a value.
            AssociatedObject.SetBinding(UIElement.VisibilityProperty, new Binding("Window.CanMaximise")
            {
                Source = this,
                Converter = new BooleanToVisibilityConverter()
            });

            AssociatedObject.Click += HandleClick;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            BindingOperations.ClearBinding(AssociatedObject, UIElement.VisibilityProperty);

            AssociatedObject.Click -= HandleClick;
        }

        private void HandleClick(object sender, RoutedEventArgs e)
        {
            // Clicks before Window is set are ignored.
            if (Window != null)
            {
                Window.ToggleWindowState();
            }
        }
    }
}
