/*
 * Code-behind for the session list's default view, which shows the active session item; it only
 * loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public partial class SessionListView : UserControl
	{
		public SessionListView()
		{
			InitializeComponent();
		}
	}
}
