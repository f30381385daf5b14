using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	/// <summary>
	/// Interaction logic for QueriesByAlertView.xaml
	/// </summary>
	public partial class QueriesByAlertView : UserControl
	{
		public QueriesByAlertView()
		{
			InitializeComponent();
		}
	}
}
