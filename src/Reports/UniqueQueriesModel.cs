/*
 * Lists each distinct SQL statement once, with its count, durations and flags, and exports that
 * list as XML or JSON. Update merges incoming snapshots into unfilteredQueries by RawSql, and
 * StatementsCollection exposes that list as a view that the navigation members and the UI read.
 * Filter changes only reinstall the view's predicate, so rows are hidden without being removed,
 * and both exports read the full unfiltered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;
using System.Windows.Input;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports
{
    [Serializable]
    public class UniqueQueriesModel : ReportBase<IEnumerable<QueryAggregationSnapshot>>, INavigateItems
    {
        private readonly FilterServiceModel filterService;
        /// <summary>
        /// Every aggregation seen so far, regardless of filters; filtering happens only on the view
        /// over it.
        /// </summary>
        private readonly BindableCollection<QueryAggregation> unfilteredQueries
            = new BindableCollection<QueryAggregation>();
        private EventHandler filterServiceOnFiltersChanged;
        public override string JsonReportName => "uniqueQueries";
        public override bool FilteringSupported => true;

        public UniqueQueriesModel(Func<IEnumerable<QueryAggregationSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
            : base(trackingService, getSnapshot)
        {
            this.filterService = filterService;
            DisplayName = "Unique Queries";
            StatementsCollection = new CollectionViewSource { Source = unfilteredQueries };
            filterServiceOnFiltersChanged = FilterServiceOnFiltersChanged;
            filterService.FiltersChanged += filterServiceOnFiltersChanged;
            // Applies filters that already exist when the report is built, instead of waiting for
            // the first FiltersChanged event.
            ApplyFilters();
        }

        public CollectionViewSource StatementsCollection { get; set; }

        /// <summary>
        /// Counts only rows visible through the view, so filtered-out queries are excluded; the
        /// cast relies on WPF giving a ListCollectionView for a list source.
        /// </summary>
        public int Count => ((ListCollectionView)StatementsCollection.View).Count;

        public QueryAggregation GetItemAt(int index)
        {
            return (QueryAggregation)((ListCollectionView)StatementsCollection.View).GetItemAt(index);
        }

        private void ApplyFilters()
        {
            // Clearing first means an empty filter set shows every row with no predicate at all.
            // Otherwise the predicate is reinstalled, and assigning Filter makes the view
            // re-evaluate all rows against the current filters.
            StatementsCollection.View.Filter = null;
            if (filterService.Filters.Count != 0)
                StatementsCollection.View.Filter = FilterStatements;
        }

        private bool FilterStatements(object statement)
        {
            return filterService.FilterStatement((IFilterableStatementSnapshot) statement);
        }

        public override void Clear()
        {
            unfilteredQueries.Clear();
            NotifyOfPropertyChange(string.Empty);
        }

        public void NextItem()
        {
            // MoveCurrentToNext returns false once it passes the last row, leaving the position
            // past the end. Moving back to the last row keeps a row selected.
            if (StatementsCollection.View.MoveCurrentToNext() == false)
            {
                StatementsCollection.View.MoveCurrentToLast();
            }

        }

        public void PreviousItem()
        {
            if (StatementsCollection.View.MoveCurrentToPrevious() == false)
            {
                StatementsCollection.View.MoveCurrentToFirst();
            }
        }

        protected override void Update(IEnumerable<QueryAggregationSnapshot> snapshots)
        {
            foreach (var snapshot in snapshots)
            {
                // ReSharper disable LoopCanBeConvertedToQuery
                var queryAggregation = unfilteredQueries.Where(query => query.RawSql == snapshot.RawSql)
                    .FirstOrDefault();
                // ReSharper restore LoopCanBeConvertedToQuery
                if (queryAggregation != null)
                {
                    queryAggregation.UpdateFrom(snapshot);
                }
                else
                {
                    unfilteredQueries.Add(QueryAggregation.CreateFrom(snapshot));
                    // Only the first query added to an empty list becomes the current item, so the
                    // view gains a selection without later additions moving it.
                    if (unfilteredQueries.Count == 1)
                        StatementsCollection.View.MoveCurrentToFirst();
                }
            }
            // Raised once after the whole batch is merged, not once per snapshot.
            if (NotifyOnUpdate != null)
                NotifyOnUpdate();
        }

        public override XElement ExportReportToXml()
        {
            return new XElement(Namespace + "unique-queries",
                                from x in unfilteredQueries
                                select new XElement(Namespace + "query",
                                                    new XAttribute("count", x.Count),
                                                    x.Duration.ToXml(),
                                                    x.AverageDuration.ToXml("average-duration"),
                                                    new XAttribute("is-cached", x.IsCached),
                                                    new XAttribute("is-ddl", x.IsDDL),
                                                    new XElement(Namespace + "short-sql", x.ShortSql),
                                                    new XElement(Namespace + "formatted-sql", x.FormattedSql)
                                    )
                );
        }

        public override JContainer ExportReportToJson()
        {
            // Unlike the XML export, the JSON entries carry the average duration but not the total
            // duration.
            return new JArray(from x in unfilteredQueries
                select new JObject(
                    new JProperty("averageDuration", x.AverageDuration),
                    new JProperty("count", x.Count),
                    new JProperty("isCached", x.IsCached),
                    new JProperty("isDdl", x.IsDDL),
                    new JProperty("shortSql", x.ShortSql),
                    new JProperty("formattedSql", x.FormattedSql)
                    )
                );
        }

        public void CancelSorting(MouseButtonEventArgs e)
        {
            // Dropping every sort description returns the view to the order of the underlying
            // list. Marking the event handled stops the click from routing on to other handlers.
            StatementsCollection.View.SortDescriptions.Clear();
            e.Handled = true;
        }

        private void FilterServiceOnFiltersChanged(object sender, EventArgs args)
        {
            ApplyFilters();
        }
    }
}
