/*
 * Code-behind for the WPF statement tables control; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	/// <summary>
	/// StatementTablesView
	/// </summary>
	public partial class StatementTablesView : UserControl
    {
        public StatementTablesView()
        {
			this.InitializeComponent();
		}
    }
}
