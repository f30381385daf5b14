using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Shell.ApplicationMenuViews
{
	public partial class Compact : UserControl
	{
	}
}
