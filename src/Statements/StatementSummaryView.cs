/*
 * Code-behind for the WPF statement summary control; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	/// <summary>
	/// StatementSummaryView
	/// </summary>
	public partial class StatementSummaryView : UserControl
    {
        public StatementSummaryView()
        {
			this.InitializeComponent();
		}
    }
}
