/*
 * Set-up shared by search boxes: every edit is pushed to the bound source at once, so the list it
 * filters follows the typing, and Escape clears a box that holds text.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public static class ControlHelpers
	{
		public static void SetUpAutoFilterAndAutoClearPossibilitiesForTextBox(TextBox textBox)
		{
			textBox.TextChanged += (sender, e) =>
			{
				var binding = textBox.GetBindingExpression(TextBox.TextProperty);
				if (binding != null)
					binding.UpdateSource();
			};
			textBox.KeyDown += (sender, e) =>
			{
				if (e.Key != Key.Escape || string.IsNullOrEmpty(textBox.Text))
					return;
				textBox.Clear();
				e.Handled = true;
			};
		}
	}
}
