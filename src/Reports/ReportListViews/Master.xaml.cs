/*
 * Code-behind for the Master WPF user control; the constructor does nothing but load the
 * XAML-defined layout.
 */
using HibernatingRhinos.Profiler.Client.Reports.Abstract;

namespace HibernatingRhinos.Profiler.Client.Reports.ReportListViews
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	
	/// <summary>
	/// Interaction logic for Master.xaml
	/// </summary>
	public partial class Master : UserControl
	{
		public Master()
		{
			InitializeComponent();
		}
	}
}
