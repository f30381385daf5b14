using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Settings
{
	/// <summary>
	/// Interaction logic for SettingsDialogView.xaml
	/// </summary>
	public partial class SettingsDialogView : UserControl
	{
		public SettingsDialogView()
		{
			InitializeComponent();
		}
	}
}
