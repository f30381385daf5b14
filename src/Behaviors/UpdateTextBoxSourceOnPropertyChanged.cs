/*
 * Pushes a TextBox's text to its bound source on every text change, instead of waiting for the
 * binding's own update trigger.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
    public class UpdateTextBoxSourceOnPropertyChanged : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += TextBoxTextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= TextBoxTextChanged;
        }

        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var be = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            // If Text is not bound there is no expression, so nothing is pushed.
            if (be != null) be.UpdateSource();
        }
    }
}
