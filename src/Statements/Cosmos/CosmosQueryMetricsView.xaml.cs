/*
 * Code-behind that only loads the query-metrics view markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    public partial class CosmosQueryMetricsView: UserControl
    {
        public CosmosQueryMetricsView()
        {
            InitializeComponent();
        }
    }
}
