/*
 * WPF user control code-behind that only builds its XAML-declared content when constructed.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Filtering.FilterServiceViews
{
	/// <summary>
	/// Interaction logic for Edit.xaml
	/// </summary>
	public partial class Edit : UserControl
	{
		public Edit()
		{
			InitializeComponent();
		}
	}
}
