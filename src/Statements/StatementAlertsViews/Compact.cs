/*
 * Code-behind for the compact layout of the statement alerts view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.StatementAlertsViews
{
    /// <summary>
    /// Interaction logic for Compact.xaml
    /// </summary>
    public partial class Compact : UserControl
    {
        public Compact()
        {
            this.InitializeComponent();
        }
    }
}
