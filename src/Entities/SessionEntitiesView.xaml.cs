/*
 * WPF user control code-behind whose parameterless constructor only loads the markup; it has no
 * other members.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.Entities
{
	/// <summary>
	/// Interaction logic for SessionEntitiesView.xaml
	/// </summary>
	public partial class SessionEntitiesView : UserControl
	{
		public SessionEntitiesView()
		{
			InitializeComponent();
		}
	}
}
