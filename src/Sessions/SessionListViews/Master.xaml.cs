/*
 * Code-behind for the Master view; it only loads its markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions.SessionListViews
{
	public partial class Master : UserControl
	{
		public Master()
		{
			InitializeComponent();
		}
	}
}
