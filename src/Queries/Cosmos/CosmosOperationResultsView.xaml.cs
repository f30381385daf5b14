/*
 * Code-behind for the Cosmos results view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Queries.Cosmos
{
    public partial class CosmosOperationResultsView : UserControl
    {
        public CosmosOperationResultsView()
        {
            InitializeComponent();
        }
    }
}
