/*
 * Code-behind for the licence view (the menu's licence state and the licence dialog); it only
 * loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
	public partial class LicenseInformationView : UserControl
	{
		public LicenseInformationView()
		{
			InitializeComponent();
		}
	}
}
