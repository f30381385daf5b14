/*
 * Holds the overall-usage figures of the current profiling session as a report fed by a snapshot
 * function. Each Update copies the snapshot's totals and averages into properties and reapplies
 * the user's chosen sort to the aggregated alerts. The snapshot's alert order is kept separately
 * so sorting can be cancelled back to it. The same data can be exported as XML or as JSON, which
 * differ in translation, rounding and how a missing average row count is handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Newtonsoft.Json.Linq;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
    [System.Serializable]
    public class OverallUsage : Report<OverallUsageSnapshot>
    {
        private readonly Sorter<IAggregatedAlertSnapshot> sorter;
        private readonly ColumnResolversRegistry<IAggregatedAlertSnapshot> columnResolvers;

        /// <summary>
        /// The alerts in snapshot order; sorting only replaces AggregatedAlerts, so CancelSorting
        /// can restore this.
        /// </summary>
        private IEnumerable<IAggregatedAlertSnapshot> unsortedAlerts;

        public OverallUsage(Func<OverallUsageSnapshot> getSnapshot, ITrackingService trackingService)
            : base(trackingService, getSnapshot, null)
        {
            // Collections start empty rather than null so exports and bindings work before the
            // first Update.
            DisplayName = "Overall Usage";
            AggregatedAlerts = new IAggregatedAlertSnapshot[0];
            unsortedAlerts = new IAggregatedAlertSnapshot[0];
            AggregatedEntities = new Dictionary<string, TotalAndAverage>();

            sorter = new Sorter<IAggregatedAlertSnapshot>();
            columnResolvers = new ColumnResolversRegistry<IAggregatedAlertSnapshot>();
            // Sort looks column names up here: "Count" sorts by occurrence count, "Alerts" by
            // alert title.
            columnResolvers.Register("Count", x => new KeyValuePair<string, object>("Count", x.Count));
            columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alert.Title));
            CurrentSort = new SortSpecification<IAggregatedAlertSnapshot>(trackingService) {Direction = ListSortDirection.Descending};
        }

        public SortSpecification<IAggregatedAlertSnapshot> CurrentSort { get; set; }
        public IDictionary<string, TotalAndAverage> AggregatedEntities { get; set; }
        public IEnumerable<IAggregatedAlertSnapshot> AggregatedAlerts { get; set; }
        public double AverageEntitiesLoadedPerSession { get; set; }
        public int NumberOfEntitiesTypes { get; set; }
        public int NumberOfAlerts { get; set; }
        public double? AverageQueryRowCount { get; set; }
        public int NumberOfTransactionRollbacks { get; set; }
        public int NumberOfTransactionCommits { get; set; }
        public int NumberOfTransactions { get; set; }
        public double AverageStatementsPerSession { get; set; }
        public int CountOfSessions { get; set; }

        /// <summary>
        /// Missing alerts or entities in the snapshot become empty collections, and both alert
        /// fields share the same instance until a sort replaces AggregatedAlerts.
        /// </summary>
        protected override void Update(OverallUsageSnapshot snapshot)
        {
            unsortedAlerts = AggregatedAlerts = snapshot.AggregatedAlerts ?? new IAggregatedAlertSnapshot[0];
            AggregatedEntities = snapshot.AggregatedEntities ?? new Dictionary<string, TotalAndAverage>();
            AverageEntitiesLoadedPerSession = snapshot.AverageEntitiesLoadedPerSession;
            AverageQueryRowCount = snapshot.AverageQueryRowCount;
            AverageStatementsPerSession = snapshot.AverageStatementsPerSession;
            CountOfSessions = snapshot.CountOfSessions;
            NumberOfAlerts = snapshot.NumberOfAlerts;
            NumberOfEntitiesTypes = snapshot.NumberOfEntitiesTypes;
            NumberOfTransactionCommits = snapshot.NumberOfTransactionCommits;
            NumberOfTransactionRollbacks = snapshot.NumberOfTransactionRollbacks;
            NumberOfTransactions = snapshot.NumberOfTransactions;

            // Reapplies the last chosen column so fresh data keeps the user's ordering instead of
            // reverting to snapshot order.
            SortBySelectedColumn();
        }

        /// <summary>
        /// Does nothing; the figures stay until the next Update overwrites them.
        /// </summary>
        public override void Clear()
        {

        }

        public override XElement ExportReport()
        {
            // Alerts are written in the current AggregatedAlerts order, so a sorted view exports
            // sorted, and titles are written untranslated.
            var report = new XElement(Namespace + "overall-usage",
                new XElement(Namespace + "aggregated-alerts",
                    AggregatedAlerts.Select(x => new XElement(Namespace + "alert",
                        new XAttribute("title", x.Alert.Title),
                        new XAttribute("help-topic", x.Alert.HelpTopic),
                        new XAttribute("severity", x.Alert.Severity),
                        new XAttribute("count", x.Count)))),
                new XElement(Namespace + "aggregated-entities",
                    AggregatedEntities.Select(x => new XElement(Namespace + "entity",
                        new XAttribute("name", x.Key),
                        new XAttribute("total", x.Value.Total),
                        new XAttribute("average-per-session", x.Value.Average)))),
                new XElement(Namespace + "average-entities-loaded-per-session", AverageEntitiesLoadedPerSession),
                new XElement(Namespace + "average-statements-per-session", AverageStatementsPerSession),
                new XElement(Namespace + "count-of-sessions", CountOfSessions),
                new XElement(Namespace + "number-of-alerts", NumberOfAlerts),
                new XElement(Namespace + "number-of-entities-types", NumberOfEntitiesTypes),
                new XElement(Namespace + "number-of-transaction-commits", NumberOfTransactionCommits),
                new XElement(Namespace + "number-of-transaction-rollbacks", NumberOfTransactionRollbacks),
                new XElement(Namespace + "number-of-transactions", NumberOfTransactions)
                );

            // The average row count is optional and, when present, is appended after all other
            // elements.
            if (AverageQueryRowCount.HasValue)
            {
                report.Add(new XElement(Namespace + "average-query-row-count", AverageQueryRowCount));
            }
            return report;
        }

        public override string JsonReportName
        {
            get { return "overallUsage"; }
        }

        [CLSCompliant(false)]
        protected override JContainer ExportReportToJson()
        {
            return new JObject(
                new JProperty("aggregatedAlerts", 
                    new JArray(
                        AggregatedAlerts.Select(x => new JObject(
                            new JProperty("alert", Profile.Current.Translate(x.Alert.Title)),
                            new JProperty("helpTopic", x.Alert.HelpTopic),
                            new JProperty("count", x.Count))))),
                new JProperty("aggregatedEntities",
                    new JArray(
                        AggregatedEntities.Select(x => new JObject(
                            new JProperty("name", x.Key),
                            new JProperty("total", x.Value.Total),
                            new JProperty("averagePerSession", Math.Round(x.Value.Average, 2)))))),
                new JProperty("averageEntitiesLoadedPerSession", AverageEntitiesLoadedPerSession),

                new JProperty("averageQueryRowCount", Math.Round(AverageQueryRowCount ?? 0, 2)),
                new JProperty("averageStatementsPerSession", Math.Round(AverageStatementsPerSession, 2)),
                new JProperty("countOfSessions", CountOfSessions),
                new JProperty("numberOfAlerts", NumberOfAlerts),
                new JProperty("numberOfEntitiesTypes", NumberOfEntitiesTypes),
                new JProperty("numberOfTransactionCommits", NumberOfTransactionCommits),
                new JProperty("numberOfTransactionRollbacks", NumberOfTransactionRollbacks),
                new JProperty("numberOfTransactions", NumberOfTransactions));
        }

        /// <summary>
        /// Records the resolver and column name on CurrentSort, then sorts a list copy of the
        /// current alerts; unsortedAlerts is left untouched.
        /// </summary>
        public void Sort(string columnName)
        {
            CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
            CurrentSort.ColumnName = columnName;
            AggregatedAlerts = sorter.Sort(AggregatedAlerts.ToList(), CurrentSort);
        }

        public void SortBySelectedColumn()
        {
            // Skips sorting while no column is defined, e.g. after CancelSorting, so Update then
            // leaves snapshot order.
            if (CurrentSort.IsUndefined == false)
            {
                AggregatedAlerts = sorter.Sort(AggregatedAlerts.ToList(), CurrentSort);
            }
        }

        /// <summary>
        /// Restores snapshot order and marks the sort undefined so later Updates stop re-sorting
        /// until Sort is called again.
        /// </summary>
        public override void CancelSorting()
        {
            AggregatedAlerts = unsortedAlerts;
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = "";
        }
    }
}
