/*
 * Code-behind for the session statistics view; it only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public partial class SessionStatisticsView : UserControl
	{
		public SessionStatisticsView()
		{
			InitializeComponent();
		}
	}
}
