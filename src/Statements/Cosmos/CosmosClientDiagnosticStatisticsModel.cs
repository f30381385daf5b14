/*
 * Holds the Cosmos operation selected in the statement list for a tab titled DIAGNOSTICS, so its
 * view can bind to it. The summary conductor calls UpdateStatement whenever the selection changes,
 * and Clear to empty the tab.
 */
using System.ComponentModel;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    public class CosmosClientDiagnosticStatisticsModel : ScreenWithoutViewCache, IStatementSummaryScreen
    {
        public CosmosClientDiagnosticStatisticsModel()
        {
            DisplayName = "DIAGNOSTICS";
        }

        private CosmosOperationModel operation;

        public CosmosOperationModel Operation
        {
            get { return operation; }
            set
            {
                operation = value;
                NotifyOfPropertyChange(() => Operation);
            }
        }

        public void Clear()
        {
            Operation = null;
        }

        public void UpdateStatement(IStatementModel model)
        {
            // A model that is not a CosmosOperationModel is ignored, so the previously shown
            // operation stays in place instead of being cleared.
            if (model is CosmosOperationModel op) Operation = op;
        }
    }
}
