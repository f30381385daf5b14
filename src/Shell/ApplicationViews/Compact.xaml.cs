/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Shell.ApplicationViews
{
	public partial class Compact : UserControl
	{
		public Compact()
		{
            this.InitializeComponent();
        }
	}
}
