/*
 * Code-behind for the session view. Its constructor only loads the markup, so all the view's
 * behavior comes from its markup and bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using Screen=Caliburn.Micro.Screen;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	/// <summary>
	/// Interaction logic for SessionView.xaml
	/// </summary>
	public partial class SessionView : UserControl
	{
		public SessionView()
		{
			InitializeComponent();
		}
	}
}
