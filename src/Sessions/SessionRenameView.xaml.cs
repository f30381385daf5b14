/*
 * Code-behind for the session rename dialog view; it only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public partial class SessionRenameView : UserControl
	{
		public SessionRenameView()
		{
			InitializeComponent();
		}
	}
}
