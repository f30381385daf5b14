/*
 * Code-behind for the WPF user control that renders the Cosmos diagnostics tab; it only loads its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    /// <summary>
    /// CosmosClientDiagnosticStatisticsView
    /// </summary>
    public partial class CosmosClientDiagnosticStatisticsView : UserControl
    {
        public CosmosClientDiagnosticStatisticsView()
        {
            this.InitializeComponent();
        }
    }
}
