/*
 * Conducts the statement summary tabs: details, alerts, stack trace and tables. It listens for
 * changes to the selected statement and adjusts which tabs are present. Aggregated statements lose
 * the alerts, stack trace and tables tabs. A cleared selection rebuilds every tab from scratch.
 * Each remaining tab is then handed the selected statement through UpdateStatement.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class StatementSummaryModel : SummaryModelBase
    {
        private StatementTablesModel tables = new StatementTablesModel();

        public StatementSummaryModel(SessionStatementsModel statements, BackendBridge backendBridge, ITrackingService trackingService)
            : base(statements, backendBridge, trackingService)
        {
            // This replaces the details screen that the base constructor already created, and it
            // is added to Items below.
            details = new StatementDetailsModel(trackingService);

            // The order added here sets the tab order; details is activated first.
            Items.Add(details);
            Items.Add(alerts);
            Items.Add(stackTrace);
            Items.Add(tables);

            ActivateItem(details);
        }

        protected override void EnsureProperSummaries(object s, PropertyChangedEventArgs e)
        {
            // All other property changes on the statements model are ignored.
            if (e.PropertyName != "SelectedStatement")
            {
                return;
            }

            // Clear and reset the items
            if (statements.SelectedStatement == null)
            {
                // Fresh screen instances drop any state left from the previous selection. The
                // method returns here, so UpdateStatement is not called with a null statement.
                Items.Clear();
                details = new StatementDetailsModel(trackingService);
                alerts = new StatementAlertsModel();
                stackTrace = new StatementStackTraceModel();
                tables = new StatementTablesModel();
                Items.Add(details);
                Items.Add(alerts);
                Items.Add(stackTrace);
                Items.Add(tables);
                ActivateItem(details);
                return;
            }
            // If aggregated, omit screens that makes no sense
            else if (statements.SelectedStatement.IsAggregate)
            {
                // CloseItem removes these tabs from Items. The details tab stays and is still
                // updated below.
                this.CloseItem(alerts);
                this.CloseItem(stackTrace);
                this.CloseItem(tables);
            }
            // Always display alerts if there are any
            else if (statements.SelectedStatement.Alerts != null)
            {
                // Alerts is inserted at index 1 so it sits right after details, while the stack
                // trace and tables tabs are appended. A non-aggregate statement whose Alerts is
                // null takes neither branch, so the tab set stays as the previous selection left
                // it.
                if (!Items.Contains(alerts))
                    Items.Insert(1, alerts);

                if (!Items.Contains(stackTrace))
                    Items.Add(stackTrace);

                if (!Items.Contains(tables))
                    Items.Add(tables);
            }

            // Only the screens currently in Items receive the new statement; closed screens are
            // not updated.
            Items.Apply(x => x.UpdateStatement(statements.SelectedStatement));
        }

        public override void Clear()
        {
            base.Clear();
            // The base Clear resets only details, alerts and the stack trace, so the tables
            // screen, which this class owns, is cleared here.
            tables.Clear();
        }
    }
}
