/*
 * Code-behind for the licence agreement dialog view; it only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
	public partial class LicenseAgreementView : UserControl
	{
		public LicenseAgreementView()
		{
			InitializeComponent();
		}
	}
}
