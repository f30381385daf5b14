/*
 * Code-behind for the filter control; it only loads its markup.
 */
using System.Windows;
using HibernatingRhinos.Profiler.Client.Controls;

namespace HibernatingRhinos.Profiler.Client.Filtering.Controls
{
	public partial class FilterControlView
	{
		public FilterControlView()
		{
			InitializeComponent();
		}
	}
}
