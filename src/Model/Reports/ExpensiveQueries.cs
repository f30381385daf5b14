/*
 * Keeps a live list of query aggregations that mirrors the latest snapshots, matched by raw SQL
 * text, and exposes a filtered, ordered view for display plus XML and JSON exports. Each polling
 * Update drops aggregations missing from the snapshot, refreshes the rest in place and adds new
 * ones. Any collection change, or a change in count or average duration, re-sorts the list when a
 * sort column is set. Sorting builds a fresh collection rather than reordering in place, so the
 * change handler has to be attached again each time. Selection is tracked through an IsSelected
 * flag on the aggregation itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
    [Serializable]
    public class ExpensiveQueries : Report<IEnumerable<QueryAggregationSnapshot>>
    {
        /// <summary>
        /// Holds every aggregation regardless of filter; its order is the user's chosen sort when
        /// one is set.
        /// </summary>
        private ObservableCollection<QueryAggregation> unfilteredQueries = new ObservableCollection<QueryAggregation>();        
        private QueryAggregation currentQueryAggregation;

        public ExpensiveQueries(Func<IEnumerable<QueryAggregationSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
            :base(trackingService, getSnapshot, filterService)
        {
            DisplayName = "Expensive Queries";
            unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
        }

        private void UnfilteredQueriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            SortBySelectedColumn();
        }

        public QueryAggregation CurrentQueryAggregation
        {
            set
            {
                // The flag is cleared on the old selection first, so at most one aggregation set
                // through this property is marked selected.
                if(currentQueryAggregation != null)
                    currentQueryAggregation.IsSelected = false;
                currentQueryAggregation = value;
                if(currentQueryAggregation != null)
                    currentQueryAggregation.IsSelected = true;
            }
            get
            {
                // With nothing selected, the getter lazily selects the first filtered aggregation,
                // so reading it can change state; it stays null when the filtered view is empty.
                if (currentQueryAggregation == null)
                {
                    currentQueryAggregation = FilteredQueries.FirstOrDefault();
                    if (currentQueryAggregation != null)
                        currentQueryAggregation.IsSelected = true;
                }
                return currentQueryAggregation;
            }
        }

        

        public ObservableCollection<QueryAggregation> FilteredQueries
        {
            get 
            {
                // Without a user sort, the view falls back to highest average duration first. With
                // a user sort, it keeps the order of the underlying list, which
                // SortBySelectedColumn maintains. Every read builds a new collection.
                if(CurrentSort.IsUndefined)
                {
                    return new ObservableCollection<QueryAggregation>(
                        unfilteredQueries.Where(x => filterService.FilterStatement(x))
                            .OrderByDescending(x => x.AverageDuration));
                }
                else 
                {
                    return new ObservableCollection<QueryAggregation>(
                        unfilteredQueries.Where(x => filterService.FilterStatement(x)));
                }
            }
        }

        public override void Clear()
        {
            unfilteredQueries.Clear();
            CurrentQueryAggregation = null;
        }

        protected override void Update(IEnumerable<QueryAggregationSnapshot> snapshots)
        {
            RemoveNoLongerPresent(snapshots);

            foreach (var snapshot in snapshots)
            {
                // Aggregations are matched by exact raw SQL text, using a linear scan for each
                // snapshot.
                var queryAggregation = unfilteredQueries.Where(query => query.RawSql == snapshot.RawSql).FirstOrDefault();

                if (queryAggregation != null)
                {
                    var oldCount = queryAggregation.Count;
                    var oldAverageDuration = queryAggregation.AverageDuration;

                    queryAggregation.UpdateFrom(snapshot);
                    
                    // Re-sorts only when count or average duration moved, the two numeric values
                    // the registered sort columns read.
                    if (oldCount != queryAggregation.Count || oldAverageDuration != queryAggregation.AverageDuration)
                    {
                        SortBySelectedColumn();
                    }
                }
                else
                {
                    // Adding raises CollectionChanged, and the handler re-sorts the list.
                    unfilteredQueries.Add(QueryAggregation.CreateFrom(snapshot));
                }
            }
        }

        private void RemoveNoLongerPresent(IEnumerable<QueryAggregationSnapshot> snapshots)
        {
            // Matches are collected first and removed afterwards, because removing from
            // unfilteredQueries inside its own foreach would invalidate the enumeration.
            IList<QueryAggregation> noLongerPresent = new List<QueryAggregation>();
            
            foreach (var query in unfilteredQueries)
            {
                var snapshot =
                    snapshots.Where(x => x.RawSql == query.RawSql).FirstOrDefault();

                if (snapshot == null)
                {
                    noLongerPresent.Add(query);
                }
            }

            foreach (var query in noLongerPresent)
            {
                unfilteredQueries.Remove(query);
            }
        }

        public override bool FilteringSupported => true;

        /// <summary>
        /// Exports every aggregation in list order, ignoring the current filter; durations are
        /// rendered through ToXml.
        /// </summary>
        public override XElement ExportReport()
        {
            return new XElement(Namespace + "expensive-queries",
                                                from x in unfilteredQueries
                                                select
                                                    new XElement(Namespace + "query",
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

        public override string JsonReportName => "expensiveQueries";

        [CLSCompliant(false)]
        protected override JContainer ExportReportToJson()
        {
            var jsonOutput = new JArray();

            var queries = unfilteredQueries
                .Select(x =>
                            {
                                return new JObject
                                        {
                                            new JProperty("averageDuration", x.AverageDuration),
                                            new JProperty("count", x.Count),
                                            new JProperty("isCached", x.IsCached),
                                            new JProperty("isDdl", x.IsDDL),
                                            new JProperty("shortSql", x.ShortSql),
                                            new JProperty("formattedSql", x.FormattedSql)
                                        };
                            });

            // Aggregate serves only to append each object to jsonOutput; the accumulator is that
            // same array throughout.
            queries.Aggregate(jsonOutput, (acc, obj) =>
                                              {
                                                  jsonOutput.Add(obj);
                                                  return acc;
                                              });

            return jsonOutput;
        }

        /// <summary>
        /// Looks up the resolver for the column name (the base registers ShortSql, AvgDuration and
        /// QueryCount), then reorders the list using the current direction.
        /// </summary>
        public void Sort(string columnName)
        {
            CurrentSort.SortColumnResolver = columnResolversRegistry.Resolve(columnName);
            CurrentSort.ColumnName = columnName;
            // The replacement collection has no handlers, so the change handler must be attached
            // again, or later adds would stop re-sorting.
            unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
            unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
        }

        public void SortBySelectedColumn()
        {
            // Does nothing while the sort is undefined; FilteredQueries then applies its own
            // average-duration ordering.
            if(!CurrentSort.IsUndefined)
            {
                unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
                unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
            }
        }
    }
}
