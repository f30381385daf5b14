/*
 * Context menu with one extra dependency property, CurrentItem: an untyped slot, null by default,
 * that bindings inside the menu's items can read.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class StarContextMenu : ContextMenu
	{
		public static readonly DependencyProperty CurrentItemProperty =
			DependencyProperty.RegisterAttached("CurrentItem", typeof (object), typeof (StarContextMenu), null);

		public object CurrentItem
		{
			get { return GetValue(CurrentItemProperty); }
			set { SetValue(CurrentItemProperty, value); }
		}
	}
}
