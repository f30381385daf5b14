/*
 * Keeps the aggregated queries for one isolation level and session, merging repeated snapshots by
 * raw SQL text and exposing a filtered, optionally sorted view. unfilteredStatements holds the
 * current display order and is rebuilt on each sort, while unsortedStatements keeps arrival order
 * so sorting can be cancelled. Adding to the ordered list fires its change handler, which re-sorts
 * by the chosen column. Statements applies the filter service on every read, and CurrentStatement
 * tracks which aggregation carries IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	public class IsolationLevelQuery : SelectionBase
	{
		private FilterServiceModel filterService;
		private QueryAggregation currentStatement;
		private readonly Sorter<QueryAggregation> sorter;
		private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;
		/// <summary>
		/// Replaced with a new collection on every sort, so the change handler has to be attached
		/// again each time.
		/// </summary>
		private ObservableCollection<QueryAggregation> unfilteredStatements;
		/// <summary>
		/// Arrival order, used by CancelSorting; it is never reordered.
		/// </summary>
		private ObservableCollection<QueryAggregation> unsortedStatements;

		public IsolationLevelQuery(FilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
			unfilteredStatements = new ObservableCollection<QueryAggregation>();
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;

			unsortedStatements = new ObservableCollection<QueryAggregation>();

			sorter = new Sorter<QueryAggregation>();
			columnResolvers = new ColumnResolversRegistry<QueryAggregation>();

			// Maps the column names accepted by Sort to the value each aggregation is compared on.
			columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
			columnResolvers.Register("AvgDuration", x => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
			columnResolvers.Register("QueryCount", x => new KeyValuePair<string, object>("QueryCount", x.Count));

			CurrentSort = new SortSpecification<QueryAggregation>(trackingService)
			{
				Direction = ListSortDirection.Descending
			};
		}

		public SortSpecification<QueryAggregation> CurrentSort { get; set; }

		private void UnfilteredStatementsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
		{
			SortBySelectedColumn();
		}

		public string IsolationLevel { get; set; }

		public string SessionId { get; set; }

		public ObservableCollection<QueryAggregation> Statements
		{
			get
			{
				// Builds a new filtered copy on each read, so edits to the returned collection do
				// not reach the stored list.
				return new ObservableCollection<QueryAggregation>(unfilteredStatements.Where(x => filterService.FilterStatement(x)));
			}
		}

		public QueryAggregation CurrentStatement
		{
			get
			{
				// With nothing passing the filter, a fresh empty aggregation is returned and is
				// not kept as the current one.
				if (!Statements.Any())
					return new QueryAggregation();

				if (currentStatement == null)
				{
					// we really select it this time
					CurrentStatement = Statements.FirstOrDefault();
				}

				return currentStatement;
			}
			set
			{
				// Null and the already current value are ignored; otherwise the old selection's
				// IsSelected flag is cleared before the new one is set.
				if (value == null)
				{
					return;
				}

				if (value == currentStatement)
				{
					return;
				}

				if (currentStatement != null)
				{
					currentStatement.IsSelected = false;
				}

				currentStatement = value;

				if (currentStatement != null)
				{
					currentStatement.IsSelected = true;
				}
			}
		}

		public void UpdateFrom(IsolationLevelQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// Statements are matched by raw SQL text, so a snapshot repeating a query updates
				// the existing aggregation instead of adding one.
				var aggregation = unfilteredStatements.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();
				if (aggregation == null)
				{
					aggregation = QueryAggregation.CreateFrom(statement);
					unfilteredStatements.Add(aggregation);
					unsortedStatements.Add(aggregation);
				}
				else
				{
					var count = aggregation.Count;
					var avgDuration = aggregation.AverageDuration;
					aggregation.UpdateFrom(statement);
					// Re-sort only when the count or average changed: count 3 with average 10
					// updated to count 3 with average 10 is skipped, while count 4 re-sorts.
					if (count == aggregation.Count)
					{
						if (avgDuration == aggregation.AverageDuration) continue;
					}
					SortBySelectedColumn();
				}
			}
		}

		public static IsolationLevelQuery CreateFrom(IsolationLevelQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var result = new IsolationLevelQuery(filterService, trackingService)
			{
				IsolationLevel = snapshot.IsolationLevel,
				SessionId = snapshot.SessionId
			};

			foreach (var statement in snapshot.Statements)
			{
				var aggregation = QueryAggregation.CreateFrom(statement);
				result.unfilteredStatements.Add(aggregation);
				result.unsortedStatements.Add(aggregation);
			}
			return result;
		}

		public void Sort(string columnName)
		{
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;

			unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
		}

		public void SortBySelectedColumn()
		{
			// Does nothing while the sort is undefined, as CancelSorting leaves it.
			if (!CurrentSort.IsUndefined)
			{
				unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
				unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			}
		}

		public void CancelSorting()
		{
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			// Copies arrival order back, which also drops any order set by Sort.
			unfilteredStatements = new ObservableCollection<QueryAggregation>(unsortedStatements);
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
		}

		public void Clear()
		{
			unfilteredStatements.Clear();
			unsortedStatements.Clear();
		}
	}
}
