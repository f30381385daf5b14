/*
 * Keeps one QueryAggregation per distinct raw SQL text, merging snapshots into an observable list
 * and re-sorting it when counts or average durations change. Sorting rebuilds the list as a new
 * collection, so the change handler is attached again each time to keep later additions triggering
 * a re-sort. FilteredQueries builds a fresh filtered copy on every read, ordered by count
 * descending until a sort column is chosen. The lazily picked current aggregation comes from that
 * copy, while both exports cover the unfiltered list in its current order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using Newtonsoft.Json.Linq;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	[Serializable]
	public class UniqueQueries : Report<IEnumerable<QueryAggregationSnapshot>>
	{
		public UniqueQueries(Func<IEnumerable<QueryAggregationSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot, filterService)
		{
            DisplayName = "Unique Queries";
		    // Any addition to or removal from the list re-applies the selected sort; with no sort
		    // chosen this does nothing.
		    unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
		}

        void UnfilteredQueriesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            SortBySelectedColumn();
        }

		private QueryAggregation currentQueryAggregation;

		public QueryAggregation CurrentQueryAggregation
		{
			get
			{
				if (currentQueryAggregation == null)
				{
                    // Taken from a freshly filtered copy, so which item comes first depends on the
                    // active filter and sort.
                    currentQueryAggregation = FilteredQueries.FirstOrDefault();
					if (currentQueryAggregation != null)
						currentQueryAggregation.IsSelected = true;
				}
				return currentQueryAggregation;
			}
            set
			{
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = false;
				currentQueryAggregation = value;
				if (currentQueryAggregation != null)
					currentQueryAggregation.IsSelected = true;
			}
		}

        /// <summary>
        /// Replaced rather than sorted in place by Sort and SortBySelectedColumn, which is why the
        /// handler is rewired after each replacement.
        /// </summary>
        private ObservableCollection<QueryAggregation> unfilteredQueries = new ObservableCollection<QueryAggregation>();

		public ObservableCollection<QueryAggregation> FilteredQueries
		{
			get
			{
                // Without a chosen sort, the most frequent queries come first; otherwise the
                // unfiltered list is already in the sorter's order and is kept as is.
                if (CurrentSort.IsUndefined)
                    return new ObservableCollection<QueryAggregation>(
                        unfilteredQueries.Where(x => filterService.FilterStatement(x)).OrderByDescending(x => x.Count));

                return new ObservableCollection<QueryAggregation>(
                        unfilteredQueries.Where(x => filterService.FilterStatement(x)));
			}
		}

	    public override void Clear()
	    {
	        unfilteredQueries.Clear();
	        // Going through the setter clears the IsSelected flag on the previous selection.
	        CurrentQueryAggregation = null;
	    }

		protected override void Update(IEnumerable<QueryAggregationSnapshot> snapshots)
		{
		    foreach (var snapshot in snapshots)
		    {
		        // Identity is the exact RawSql text, so two queries that differ only in whitespace
		        // become separate entries.
		        var oldQuery = unfilteredQueries.Where(x => x.RawSql == snapshot.RawSql).FirstOrDefault();
		        if (oldQuery != null)
		        {
                    var oldCount = oldQuery.Count;
                    var oldAvgDuration = oldQuery.AverageDuration;
		            oldQuery.UpdateFrom(snapshot);
                    // sort the list in case the occurrence of the duplicate queries has changed
                    // or the average duration has changed
                    if (oldCount != oldQuery.Count || oldAvgDuration != oldQuery.AverageDuration)
                        SortBySelectedColumn();
		        }
		        else
		        {
		            // The Add raises CollectionChanged, which re-sorts the list by the selected
		            // column.
		            unfilteredQueries.Add(QueryAggregation.CreateFrom(snapshot));
		        }
		    }
		}

		public override bool FilteringSupported
		{
			get { return true; }
		}

		public override XElement ExportReport()
		{
            return new XElement(
                Namespace + "unique-queries",
				from q in unfilteredQueries
                select new XElement(Namespace + "query",
					new XAttribute("count", q.Count),
					q.Duration.ToXml(),
					q.AverageDuration.ToXml("average-duration"),
					new XAttribute("is-cached", q.IsCached),
					new XAttribute("is-ddl", q.IsDDL),
                    new XElement(Namespace + "short-sql", q.ShortSql),
                    new XElement(Namespace + "formatted-sql", q.FormattedSql)
                )
            );
		}

		public override string JsonReportName
		{
			get { return "uniqueQueries"; }
		}

		[CLSCompliant(false)]
		protected override JContainer ExportReportToJson()
		{
			return new JArray(
				from x in unfilteredQueries 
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

        /// <summary>
        /// The resolver and column name are stored on CurrentSort before sorting because the sorter
        /// receives CurrentSort to decide the order.
        /// </summary>
        public void Sort(string columnName)
        {
            CurrentSort.SortColumnResolver = columnResolversRegistry.Resolve(columnName);
            CurrentSort.ColumnName = columnName;
            unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
            // The new collection needs the handler attached; without it, later additions would no
            // longer trigger a re-sort.
            unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
        }

        public void SortBySelectedColumn()
        {
            // Does nothing until a sort is defined, leaving entries in insertion order.
            if (!CurrentSort.IsUndefined)
            {
                unfilteredQueries = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredQueries, CurrentSort));
                unfilteredQueries.CollectionChanged += UnfilteredQueriesOnCollectionChanged;
            }
        }
	}
}
