/*
 * Code-behind for a WPF user control whose constructor just builds the content from its XAML.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.FilterServiceViews
{
	/// <summary>
	/// Interaction logic for Toolbar.xaml
	/// </summary>
	public partial class Toolbar : UserControl
	{
		public Toolbar()
		{
			InitializeComponent();
		}
	}
}
