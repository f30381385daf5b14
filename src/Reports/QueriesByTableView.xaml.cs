/*
 * Code-behind for the table report view; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public partial class QueriesByTableView : UserControl
	{
		public QueriesByTableView()
		{
			InitializeComponent();
		}
	}
}
