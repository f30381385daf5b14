/*
 * Code-behind for the report list view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public partial class ReportListView : UserControl
	{
		public ReportListView()
		{
			InitializeComponent();
		}
	}
}
