/*
 * WPF user control code-behind that only builds the content declared in its XAML markup.
 */
using System.Windows.Controls;


namespace HibernatingRhinos.Profiler.Client.ErrorReporting
{
	/// <summary>
	/// Interaction logic for ReportingUserInfoView.xaml
	/// </summary>
	public partial class ReportingUserInfoView : UserControl
	{
		public ReportingUserInfoView()
		{
			InitializeComponent();
		}
	}
}
