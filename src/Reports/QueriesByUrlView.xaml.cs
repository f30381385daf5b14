/*
 * Code-behind for this report view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public partial class QueriesByUrlView : UserControl
	{
		public QueriesByUrlView()
		{
			InitializeComponent();
		}
	}
}
