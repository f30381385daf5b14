/*
 * WPF user control code-behind with an empty parameterless constructor and no other members.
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
		}
	}
}
