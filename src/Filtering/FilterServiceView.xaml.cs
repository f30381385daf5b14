/*
 * Code-behind for the default filter service view; it only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	public partial class FilterServiceView : UserControl
	{
		public FilterServiceView()
		{
			InitializeComponent();
		}
	}
}
