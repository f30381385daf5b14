/*
 * Code-behind for the operation summary view, which loads the markup that lays out the tab list
 * and active tab.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    public partial class CosmosOperationSummaryView
    {
        public CosmosOperationSummaryView()
        {
            InitializeComponent();

        }
    }
}
