/*
 * Code-behind for the detailed session list layout; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions.SessionListViews
{
	/// <summary>
	/// Interaction logic for Details.xaml
	/// </summary>
	public partial class Details : UserControl
	{
		public Details()
		{
			InitializeComponent();
		}
	}
}
