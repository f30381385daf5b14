/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using HibernatingRhinos.Profiler.Client.Reports;

namespace HibernatingRhinos.Profiler.Client.Reports.ReportListViews
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	
	/// <summary>
	/// Interaction logic for Details.xaml
	/// </summary>
	public partial class Details : UserControl
	{
		public Details()
		{
			InitializeComponent();
		}
	}
}
