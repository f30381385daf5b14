/*
 * Keeps the aggregated statements for one URL and serves a filtered, sortable view of them.
 * UpdateFrom and CreateFrom turn snapshot statements into QueryAggregation objects, matching
 * repeats by RawSql, and append each new one to two lists: unfilteredStatements, which is sorted
 * and filtered, and unsortedStatements, which keeps arrival order for CancelSorting. Any addition
 * to the working list, or any change in a row's count or average, re-sorts it by CurrentSort.
 * Statements applies filterService on every read, and CurrentStatement tracks the selected row
 * through its IsSelected flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
    public class UrlQuery : SelectionBase
    {
        private readonly FilterServiceModel filterService;
        private QueryAggregation currentStatement;
        private readonly Sorter<QueryAggregation> sorter;
        private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;
        /// <summary>
        /// Arrival-order copy of every aggregation; only Clear removes items, and CancelSorting
        /// rebuilds the working list from it.
        /// </summary>
        private ObservableCollection<QueryAggregation> unsortedStatements;
        /// <summary>
        /// Working list; sorting replaces this instance, so the CollectionChanged handler is
        /// attached again each time the field is reassigned.
        /// </summary>
        private ObservableCollection<QueryAggregation> unfilteredStatements;

        public UrlQuery(FilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
            unfilteredStatements = new ObservableCollection<QueryAggregation>();
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
            unsortedStatements = new ObservableCollection<QueryAggregation>();
            sorter = new Sorter<QueryAggregation>();
            columnResolvers = new ColumnResolversRegistry<QueryAggregation>();
            columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
            columnResolvers.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
            columnResolvers.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));
            CurrentSort = new SortSpecification<QueryAggregation>(trackingService) { Direction = System.ComponentModel.ListSortDirection.Descending };
		}

        public SortSpecification<QueryAggregation> CurrentSort { get; set; }

        /// <summary>
        /// Fires on every Add and on Clear, so each new statement lands in its sorted position when
        /// a sort column is set.
        /// </summary>
        private void UnfilteredStatementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            SortBySelectedColumn();
        }

        public string Url { get; set; }

		/// <summary>
		/// Builds a new filtered collection on each read, so editing the returned collection does
		/// not change the stored statements.
		/// </summary>
		public ObservableCollection<QueryAggregation> Statements
		{
			get
			{
				return new ObservableCollection<QueryAggregation>(unfilteredStatements.Where(x => filterService.FilterStatement(x)));
			}
		}

		public QueryAggregation CurrentStatement
		{
			get
			{
				// When nothing passes the filter, a fresh empty aggregation is returned instead of
				// null, and it is not stored as the selection.
				if (Statements.Count() == 0)
					return new QueryAggregation();

				// The first read after items arrive selects the first filtered statement through
				// the setter, which also marks it IsSelected.
				if (currentStatement == null)
					CurrentStatement = Statements.FirstOrDefault();

				return currentStatement;
			}
			set
			{
				// Null and the already selected item are ignored; otherwise the old item is
				// unmarked before the new one is marked.
				if (value == null)
					return;

				if (value == currentStatement)
					return;
				if(currentStatement!=null)
					currentStatement.IsSelected = false;

				currentStatement = value;
				if (currentStatement != null)
					currentStatement.IsSelected = true;
			}
		}

        public void UpdateFrom(UrlQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// RawSql is the identity key: a snapshot whose SQL text matches an existing
				// aggregation updates that row instead of adding a new one.
				var existing = unfilteredStatements.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();
				if (existing == null)
				{
					existing = QueryAggregation.CreateFrom(statement);
				    unfilteredStatements.Add(existing);
                    unsortedStatements.Add(existing);
				    continue;
				}

				var count = existing.Count;
				var duration = existing.AverageDuration;
				existing.UpdateFrom(statement);

				// Re-sorts only when a sortable value changed; for example, a count going from 4
				// to 5 can move the row under a QueryCount sort.
				if (count != existing.Count || duration != existing.AverageDuration)
				    SortBySelectedColumn();
			}
		}

		public static UrlQuery CreateFrom(UrlQueriesSnapshot snapshot,FilterServiceModel filterService,ITrackingService trackingService)
		{
           var urlQuery = new UrlQuery(filterService, trackingService) { Url = snapshot.Url };

			foreach (var item in snapshot.Statements)
			{
				var statement = QueryAggregation.CreateFrom(item);
                urlQuery.unfilteredStatements.Add(statement);
			    urlQuery.unsortedStatements.Add(statement);
			}
			return urlQuery;
		}
        /// <summary>
        /// Looks up the key selector registered for columnName (ShortSql, AvgDuration or
        /// QueryCount), stores it in CurrentSort, and replaces the working list with a sorted copy.
        /// </summary>
        public void Sort(string columnName)
        {
            CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
            CurrentSort.ColumnName = columnName;

            unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
            
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
        }

        public void SortBySelectedColumn()
        {
            // Does nothing while no sort column is chosen, which leaves the list in arrival order.
            if (!CurrentSort.IsUndefined)
            {
                unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
                unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
            }
        }

        /// <summary>
        /// Marks the sort undefined so later additions are not re-sorted, then restores arrival
        /// order from unsortedStatements.
        /// </summary>
        public void CancelSorting()
        {
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = "";
            unfilteredStatements = new ObservableCollection<QueryAggregation>(unsortedStatements);
            unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
        }
        /// <summary>
        /// Clearing the working list raises CollectionChanged, which sorts the now empty list.
        /// </summary>
        public void Clear()
        {
            unfilteredStatements.Clear();
            unsortedStatements.Clear();
        }
    }
}
