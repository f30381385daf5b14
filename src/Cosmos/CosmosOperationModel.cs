/*
 * Wraps a captured Cosmos DB request snapshot as a statement model and exposes the snapshot's
 * fields as read-only properties. UpdateWith swaps in a newer Cosmos snapshot and signals that
 * every property changed, so all forwarding properties show the new data. The row-count texts
 * format the base CountOfRows with the shared converter and word it by operation type. The
 * ignored-alert key is built by the back end from the operation's type, resource and raw text.
 */
using System;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos;
using HibernatingRhinos.Profiler.Client.Converters;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Cosmos
{
    [Serializable]
    public class CosmosOperationModel : StatementModel
    {
        /// <summary>
        /// Not readonly because UpdateWith replaces it; every forwarding property reads whichever
        /// snapshot is current.
        /// </summary>
        private CosmosRequestOperationSnapshot snapshot;

        public CosmosOperationModel(CosmosRequestOperationSnapshot snapshot) : base(snapshot)
        {
            this.snapshot = snapshot;
        }

        public Appender.CosmosDB.Integration.CosmosOperationType OperationType => snapshot.OperationType;
        public string ItemId => snapshot.ItemId;
        public Appender.CosmosDB.Integration.CosmosProtocol Protocol => snapshot.Protocol;
        public string ResourceAddress => snapshot.ResourceAddress;
        public Appender.CosmosDB.Integration.CosmosResourceType ResourceType => snapshot.ResourceType;
        public string CollectionName => snapshot.CollectionName;
        public string DatabaseName => snapshot.DatabaseName;
        public System.Net.HttpStatusCode StatusCode => snapshot.StatusCode;
        public string Body => snapshot.Body;
        public Appender.CosmosDB.Integration.CosmosResponseHeaders ResponseHeaders => snapshot.ResponseHeaders;
        public Appender.CosmosDB.Integration.CosmosRequestHeaders RequestHeaders => snapshot.RequestHeaders;
        public Appender.CosmosDB.Integration.CosmosClientDiagnosticStatistics ClientDiagnosticStatistics => snapshot.ClientDiagnosticStatistics;
        public bool IsBatchOperation => snapshot.IsBatchOperation;
        /// <summary>
        /// Prefers the charge on the snapshot and falls back to the response headers. If both are
        /// missing, or the headers are null, the result is null.
        /// </summary>
        public double? RequestCharge => snapshot.RequestCharge ?? snapshot.ResponseHeaders?.RequestCharge;

        #region Copy

        public override bool IsSelectStatement
        {
            get
            {
                // Only query operations can count as selects; for any other operation type the
                // snapshot's own flag is ignored.
                return snapshot.OperationType == Appender.CosmosDB.Integration.CosmosOperationType.Query && snapshot.IsSelectStatement;
            }
        }

        public override bool UpdateWith(StatementSnapshot statementSnapshot)
        {
            // The base update runs first. Its result decides the return only for non-Cosmos
            // snapshots, because a Cosmos snapshot always forces a refresh.
            var shouldRefresh = base.UpdateWith(statementSnapshot);
            if (statementSnapshot is CosmosRequestOperationSnapshot cosmosSnapshot)
            {
                snapshot = cosmosSnapshot;
                shouldRefresh = true;
                // An empty property name tells binding listeners that all properties changed. That
                // is needed because every property here forwards to the snapshot just replaced.
                NotifyOfPropertyChange(string.Empty);
            }

            return shouldRefresh;
        }

        #endregion

        public override string CountOfRowsText
        {
            get
            {
                var resultsText = new CountOfRowsConverter().Convert(CountOfRows, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                // The converter's text for the count is inserted as is. The noun is "query" only
                // for query operations and "operation" for every other type.
                return string.Format("View {0} document(s) resulting from this {1}.", resultsText, OperationType == Appender.CosmosDB.Integration.CosmosOperationType.Query ? "query" : "operation");
            }
        }

        public override string CompactCountOfRowsText
        {
            get
            {
                var resultsText = new CountOfRowsConverter().Convert(CountOfRows, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                return string.Format("View {0} document(s)", resultsText);
            }
        }

        public override string GetOperationForIgnoredAlert()
        {
            return (HibernatingRhinos.Profiler.BackEnd.CosmosOperationProcessor.GetOperationForIgnoredAlert(OperationType, ResourceType, ResourceAddress, ItemId, this.RawSql));
        }
    }
}
