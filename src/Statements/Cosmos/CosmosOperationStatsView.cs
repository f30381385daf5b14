/*
 * Code-behind for the WPF user control that renders the Cosmos operation info tab; it only loads
 * its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    /// <summary>
    /// CosmosOperationStatsView
    /// </summary>
    public partial class CosmosOperationStatsView : UserControl
    {
        public CosmosOperationStatsView()
        {
            this.InitializeComponent();
        }
    }
}
