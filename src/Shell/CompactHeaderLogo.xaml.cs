using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Shell
{
	/// <summary>
	/// Interaction logic for CompactHeaderLogo.xaml
	/// </summary>
	public partial class CompactHeaderLogo : UserControl
    {
		public CompactHeaderLogo()
		{
			InitializeComponent();
		}
    }
}
