/*
 * Base for profiler reports. The non-generic part tracks activation and exports to XML or JSON
 * under a namespace built from the current profile name. Report<T> polls a snapshot function on
 * each timer tick and passes the result to the subclass's Update. It also sets up the sorter, the
 * column resolvers and a descending sort specification for query aggregations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
    [Serializable]
    public abstract class Report : PollingBase
    {
        protected readonly ITrackingService trackingService;

        protected Report(ITrackingService trackingService)
        {
            this.trackingService = trackingService;
        }

        public abstract void Clear();

        public virtual bool FilteringSupported => false;

        public virtual void ExportXml(string file)
        {
            new XDocument(ExportReport()).Save(file);
        }

        public abstract XElement ExportReport();

        [CLSCompliant(false)]
        protected virtual JContainer ExportReportToJson()
        {
            // A report that does not override this makes both ExportReportToJsonString and
            // ExportJson throw.
            throw new NotSupportedException("Exporting to JSON is not supported by this report");
        }

        public abstract string JsonReportName { get; }

        public static XNamespace Namespace => XNamespace.Get("http://reports.example/" + Profile.CurrentProfile + ".Profiler/2009/10");

        protected override void OnActivate()
        {
            // Each activation records the report's type name, converted from Pascal case into a
            // statement, under the Reports category.
            trackingService.Track("Reports", GetType().Name.MakeStatementFromPascalCase());
        }

        public string ExportReportToJsonString()
        {
            var reportValue = ExportReportToJson();

            var stringWriter = new StringWriter();

            reportValue.WriteJson(stringWriter);

            return stringWriter.GetStringBuilder().ToString();
        }

        public virtual void ExportJson(string file)
        {
            var reportValue = ExportReportToJson();
            using (var writer = File.CreateText(file))
            {
                reportValue.WriteJson(writer);
            }
        }
    }

    public abstract class Report<T> : Report
    {
        private readonly Func<T> getSnapshot;
        protected readonly Sorter<QueryAggregation> sorter;
        protected readonly Sorting.ColumnResolversRegistry<QueryAggregation> columnResolversRegistry;
        protected readonly Filtering.FilterServiceModel filterService;

        protected Report(ITrackingService trackingService, Func<T> getSnapshot, Filtering.FilterServiceModel filterService)
              : base(trackingService)
        {
            this.getSnapshot = getSnapshot;
            this.filterService = filterService;
            sorter = new Sorter<QueryAggregation>();
            columnResolversRegistry = new Sorting.ColumnResolversRegistry<QueryAggregation>();

            // Each resolver returns the column name paired with the value to compare; these three
            // names are what a subclass's Sort can look up in this registry.
            columnResolversRegistry.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
            columnResolversRegistry.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
            columnResolversRegistry.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));

            // Whichever column is chosen later, the direction starts as descending.
            CurrentSort = new SortSpecification<QueryAggregation>(trackingService) { Direction = System.ComponentModel.ListSortDirection.Descending };
        }

        public SortSpecification<QueryAggregation> CurrentSort { get; set; }

        protected abstract void Update(T snapshot);

        /// <summary>
        /// True only when no starred-sessions filter is active.
        /// </summary>
        public bool IsGoToSessionMenuVisible => filterService.Filters.OfType<Filtering.FilterByStarredSessions>().Count() == 0;
        
        public override void TimerTicked(object sender, EventArgs e)
        {
            // A finalized report unsubscribes from the shared static timer and stops polling.
            if (state == PollingState.Finalized)
            {
                PollingBase.Timer.Tick -= TimerTicked;
                return;
            }
            Update(getSnapshot());
            // A report in the NotFinalized state gets exactly one more update and then becomes
            // Finalized, so the next tick unsubscribes it; in any other state it keeps updating on
            // every tick.
            if (state == PollingState.NotFinalized)
                state = PollingState.Finalized;
        }

        public void ForceUpdate()
        {
            // Runs the same update and state step as a tick, without waiting for the timer.
            Update(getSnapshot());
            if (state == PollingState.NotFinalized)
                state = PollingState.Finalized;
        }

        public virtual void CancelSorting()
        {
            // Marks the sort as undefined and clears its column; ExpensiveQueries then orders its
            // filtered view by average duration.
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = "";
        }
    }
}
