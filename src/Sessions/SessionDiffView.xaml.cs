/*
 * Code-behind for the session diff view; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	/// <summary>
	/// Interaction logic for SessionDiffView.xaml
	/// </summary>
	public partial class SessionDiffView : UserControl
	{
		public SessionDiffView()
		{
			InitializeComponent();
		}
	}
}
