/*
 * Base conductor for the summary tabs, with one tab active at a time. It holds the shared details,
 * alerts and stack trace screens. It subscribes to the statements model's PropertyChanged, so the
 * derived EnsureProperSummaries runs on every property change there. Clear resets the shared
 * screens.
 */
using Caliburn.Micro;
using System.ComponentModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public abstract class SummaryModelBase : Conductor<IStatementSummaryScreen>.Collection.OneActive
    {
        protected readonly SessionStatementsModel statements;
        protected readonly ITrackingService trackingService;
        protected StatementDetailsModel details;
        protected StatementAlertsModel alerts = new StatementAlertsModel();
        protected StatementStackTraceModel stackTrace = new StatementStackTraceModel();
        private readonly BackendBridge backendBridge;

        public SummaryModelBase(SessionStatementsModel statements, BackendBridge backendBridge, ITrackingService trackingService)
        {
            // StatementSummaryModel's constructor later assigns a new instance over this one.
            details = new StatementDetailsModel(trackingService);

            this.statements = statements;
            this.backendBridge = backendBridge;
            this.trackingService = trackingService;
            statements.PropertyChanged += EnsureProperSummaries;
        }

        public void SelectAlerts()
        {
            // This does nothing when the alerts tab is not currently in Items, for example after
            // an aggregated statement removed it.
            var item = Items.OfType<StatementAlertsModel>().FirstOrDefault();
            if (item != null)
                ActivateItem(item);
        }

        protected abstract void EnsureProperSummaries(object s, PropertyChangedEventArgs e);

        protected override void OnViewLoaded(object view)
        {
        }

        /// <summary>
        /// Only the three screens held here are reset; a derived class clears any screens it adds
        /// itself.
        /// </summary>
        public virtual void Clear()
        {
            details.Clear();
            alerts.Clear();
            stackTrace.Clear();
        }
    }
}
