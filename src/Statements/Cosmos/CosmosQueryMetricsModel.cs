/*
 * Holds the operation shown by the query-stats tab, raising a change notification on every set so
 * bound views refresh.
 */
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    public class CosmosQueryMetricsModel : ScreenWithoutViewCache, IStatementSummaryScreen
    {
        private CosmosOperationModel operation;

        public CosmosOperationModel Operation
        {
            get => operation;
            set
            {
                operation = value;

                NotifyOfPropertyChange(() => Operation);
            }
        }

        public CosmosQueryMetricsModel()
        {
            DisplayName = "QUERY STATS";
        }

        public void Clear()
        {
            Operation = null;
        }

        /// <summary>
        /// A model that is not a cosmos operation leaves the previous operation in place. Only
        /// Clear sets it to null.
        /// </summary>
        public void UpdateStatement(IStatementModel model)
        {
            var cosmosOperationModel = model as CosmosOperationModel;
            if (cosmosOperationModel != null)
            {
                Operation = cosmosOperationModel;
            }
        }
    }
}
