/*
 * Attached to a DataGrid, this behavior copies its Value flag into the grid's SessionDiffModel
 * whenever the grid gets focus. Which grid was focused last therefore sets SelectedSessionIsRight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using HibernatingRhinos.Profiler.Client.Sessions;

namespace HibernatingRhinos.Profiler.Client.Behaviors
{
	public class SelectedOnFocusBehavior : Behavior<DataGrid>
	{
		public bool Value
		{
			get { return (bool)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(bool), typeof(SelectedOnFocusBehavior), new PropertyMetadata(false));

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.GotFocus += AssociatedObjectOnGotFocus;
		}

		/// <summary>
		/// The grid's DataContext must be a SessionDiffModel, or this cast throws.
		/// </summary>
		private void AssociatedObjectOnGotFocus(object sender, RoutedEventArgs routedEventArgs)
		{
			((SessionDiffModel) AssociatedObject.DataContext).SelectedSessionIsRight = Value;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			// Removing the handler mirrors OnAttached, so a detached behavior stops writing to the
			// model.
			AssociatedObject.GotFocus -= AssociatedObjectOnGotFocus;
		}
	}
}
