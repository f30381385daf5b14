/*
 * Button used as a sortable column header. It carries two nullable flags that templates or
 * bindings can read to show the sort direction. Both default to null, and nothing here keeps them
 * mutually exclusive, so whoever sets one should set the other to match.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class GridColumnHeader : Button
	{
		public static readonly DependencyProperty IsSortedAscendingProperty =
			DependencyProperty.Register("IsSortedAscending", typeof (bool?), typeof (GridColumnHeader), null);

		public bool? IsSortedAscending
		{
			get { return (bool?) GetValue(IsSortedAscendingProperty); }
			set { SetValue(IsSortedAscendingProperty, value); }
		}

		public static readonly DependencyProperty IsSortedDescendingProperty =
			DependencyProperty.Register("IsSortedDescending", typeof (bool?), typeof (GridColumnHeader), null);

		public bool? IsSortedDescending
		{
			get { return (bool?) GetValue(IsSortedDescendingProperty); }
			set { SetValue(IsSortedDescendingProperty, value); }
		}
	}
}
