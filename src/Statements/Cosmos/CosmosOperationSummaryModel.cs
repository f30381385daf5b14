/*
 * Keeps the tab set of the summary panel in step with the selected operation. The constructor adds
 * the default tabs (details, operation stats, alerts, call stack) and activates details. After
 * that, each selection change adds or closes tabs based on what data the operation has. It then
 * hands the operation to every remaining tab through UpdateStatement. The checks insert tabs at
 * fixed positions, so the final tab order depends on the order in which they run.
 */
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Statements.Cosmos
{
    public class CosmosOperationSummaryModel : SummaryModelBase
    {
        /// <summary>
        /// These three tab models are replaced with new instances when the selection is not a
        /// cosmos operation, and Clear resets them in place.
        /// </summary>
        private CosmosOperationStatsModel cosmosOperationStats = new CosmosOperationStatsModel();
        private CosmosQueryMetricsModel cosmosQueryMetrics = new CosmosQueryMetricsModel();
        private CosmosClientDiagnosticStatisticsModel clientDiagnosticStatistics = new CosmosClientDiagnosticStatisticsModel();

        public CosmosOperationSummaryModel(SessionStatementsModel statements, BackendBridge backendBridge, ITrackingService trackingService)
            : base(statements, backendBridge, trackingService)
        {
            details = new StatementDetailsModel(trackingService);

            Items.Add(details);
            Items.Add(cosmosOperationStats);
            Items.Add(alerts);
            Items.Add(stackTrace);

            ActivateItem(details);
        }

        protected override void EnsureProperSummaries(object s, PropertyChangedEventArgs e)
        {
            // Every property change except the selection is ignored.
            if (e.PropertyName != "SelectedStatement")
                return;

            var selectedOperation = statements.SelectedStatement as CosmosOperationModel;
            // A null or non-cosmos selection rebuilds the four default tabs from fresh models, in
            // the same order the constructor uses.
            if (selectedOperation == null)
            {
                Items.Clear();

                details = new StatementDetailsModel(trackingService);
                alerts = new StatementAlertsModel();
                stackTrace = new StatementStackTraceModel();
                cosmosOperationStats = new CosmosOperationStatsModel();
                cosmosQueryMetrics = new CosmosQueryMetricsModel();
                clientDiagnosticStatistics = new CosmosClientDiagnosticStatisticsModel();

                Items.Add(details);
                Items.Add(cosmosOperationStats);
                Items.Add(alerts);
                Items.Add(stackTrace);

                ActivateItem(details);

                return;
            }

            // An aggregate closes everything except details, but the checks below can add stats,
            // diagnostics and metrics back.
            if (selectedOperation.IsAggregate)
            {
                this.CloseItem(alerts);
                this.CloseItem(stackTrace);
                this.CloseItem(cosmosOperationStats);
                this.CloseItem(cosmosQueryMetrics);
                this.CloseItem(clientDiagnosticStatistics);
            }
            else
            {
                // A null Alerts closes nothing, so alerts and call stack keep whatever state an
                // earlier selection left them in.
                if (selectedOperation.Alerts != null)
                {
                    if (Items.Contains(alerts) == false)
                        Items.Insert(1, alerts);

                    if (Items.Contains(stackTrace) == false)
                        Items.Add(stackTrace);
                }
            }

            if (selectedOperation.IsBatchOperation == false)
            {
                // Index 1 puts stats right after details, ahead of any alerts tab inserted just
                // above.
                if (Items.Contains(cosmosOperationStats) == false)
                    Items.Insert(1, cosmosOperationStats);
            }
            else
            {
                this.CloseItem(cosmosOperationStats);
            }

            // A null ClientDiagnosticStatistics makes all three tests false, which closes the tab.
            if (selectedOperation.ClientDiagnosticStatistics?.CosmosClientScopes != null ||
                selectedOperation.ClientDiagnosticStatistics?.StoreStatistics != null ||
                selectedOperation.ClientDiagnosticStatistics?.AddressResolutionStatistics != null)
            {
                if (Items.Contains(clientDiagnosticStatistics) == false)
                    Items.Insert(2, clientDiagnosticStatistics);
            }
            else
            {
                this.CloseItem(clientDiagnosticStatistics);
            }

            // A null anywhere in the chain or an empty AllStats fails the test. Example: from
            // [details, alerts, stack], stats, diagnostics and metrics all present gives [details,
            // stats, metrics, diagnostics, alerts, stack].
            if (selectedOperation.ResponseHeaders?.QueryMetrics?.AllStats?.Count > 0)
            {
                if (Items.Contains(cosmosQueryMetrics) == false)
                    Items.Insert(2, cosmosQueryMetrics);
            }
            else
            {
                this.CloseItem(cosmosQueryMetrics);
            }

            // This runs last, so tabs inserted above also receive the operation.
            Items.Apply(x => x.UpdateStatement(selectedOperation));
        }

        /// <summary>
        /// Unlike the reset branch, this keeps the same tab instances and only clears their data.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            cosmosOperationStats.Clear();
            cosmosQueryMetrics.Clear();
            clientDiagnosticStatistics.Clear();
        }
    }
}
