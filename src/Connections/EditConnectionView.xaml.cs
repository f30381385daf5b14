/*
 * Code-behind whose constructor only loads the view's XAML markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Connections
{
	public partial class EditConnectionView : UserControl
	{
		public EditConnectionView()
		{
			InitializeComponent();
		}
	}
}
