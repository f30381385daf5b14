/*
 * Code-behind for the session usage view. The class declares no members of its own, and its
 * constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	/// <summary>
	/// Interaction logic for SessionUsageView.xaml
	/// </summary>
	public partial class SessionUsageView : UserControl
	{
		public SessionUsageView()
		{
			InitializeComponent();
		}
	}
}
