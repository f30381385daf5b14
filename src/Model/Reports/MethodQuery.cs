/*
 * Holds query aggregations for one method, merges incoming snapshots into them by raw SQL text,
 * and exposes them filtered through the filter service. Two lists share the same aggregation
 * objects: unfilteredStatements holds the current, possibly sorted, order and unsortedStatements
 * holds insertion order so CancelSorting can restore it. Every sort replaces unfilteredStatements
 * with a new collection and re-attaches the CollectionChanged handler, so each later add re-sorts
 * by the chosen column. Selection is kept in currentStatement and mirrored on each aggregation's
 * IsSelected flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.Appender.NHibernate;
using System.Collections.Specialized;

using System.Linq;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Model.Reports
{
	public class MethodQuery : SelectionBase
	{
		private readonly FilterServiceModel filterService;
		/// <summary>
		/// This field is reassigned on every sort rather than sorted in place, so a reference to an
		/// earlier instance no longer sees later changes.
		/// </summary>
		private ObservableCollection<QueryAggregation> unfilteredStatements = new ObservableCollection<QueryAggregation>();
		/// <summary>
		/// This keeps the order in which aggregations arrived and is never sorted.
		/// </summary>
		private ObservableCollection<QueryAggregation> unsortedStatements = new ObservableCollection<QueryAggregation>();
		[NonSerialized] 
		private QueryAggregation currentStatement;
		private readonly Sorter<QueryAggregation> sorter;
		private readonly ColumnResolversRegistry<QueryAggregation> columnResolvers;

		public MethodQuery(FilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;

			sorter = new Sorter<QueryAggregation>();
			columnResolvers = new ColumnResolversRegistry<QueryAggregation>();
			columnResolvers.Register("ShortSql", (x) => new KeyValuePair<string, object>("ShortSql", x.ShortSql));
			columnResolvers.Register("AvgDuration", (x) => new KeyValuePair<string, object>("AvgDuration", x.AverageDuration));
			columnResolvers.Register("QueryCount", (x) => new KeyValuePair<string, object>("QueryCount", x.Count));

			// Starts descending; SortBySelectedColumn does nothing while this spec reports
			// IsUndefined.
			CurrentSort = new SortSpecification<QueryAggregation>(trackingService) { Direction = ListSortDirection.Descending };
		}

		public string Name { get; set; }

		public string FullName { get; set; }

		public string TypeName { get; set; }

		public SortSpecification<QueryAggregation> CurrentSort { get; set; }

		/// <summary>
		/// Each add to the current collection re-sorts it, and the re-sort swaps in a new
		/// collection. This handler must therefore be attached again after each replacement, or
		/// later additions stop triggering a sort.
		/// </summary>
		private void UnfilteredStatementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			SortBySelectedColumn();
		}

		public ObservableCollection<QueryAggregation> Statements
		{
			// Each read builds a new filtered copy, so changes made to the returned collection
			// never reach the model, and every read repeats the filtering.
			get { return new ObservableCollection<QueryAggregation>(unfilteredStatements.Where(x => filterService.FilterStatement(x))); }
		}

		public QueryAggregation CurrentStatement
		{
			get
			{
				// When nothing passes the filter, a fresh empty aggregation is returned and the
				// stored selection is left untouched.
				if (Statements.Count() == 0)
				{
					return new QueryAggregation();
				}

				// Lazily selects the first visible statement. A stored selection is kept even if
				// the filter later hides it.
				if (currentStatement == null)
				{
					currentStatement = Statements.FirstOrDefault();
					if (currentStatement != null)
						currentStatement.IsSelected = true;
				}

				return currentStatement;
			}
			set
			{
				// Null is ignored, so this setter cannot clear the selection.
				if (value == null) return;

				if (currentStatement != null)
					currentStatement.IsSelected = false;

				currentStatement = value;

				if (currentStatement != null)
					currentStatement.IsSelected = true;
			}
		}

		public void UpdateFrom(MethodQueriesSnapshot snapshot)
		{
			foreach (var statement in snapshot.Statements)
			{
				// Matching uses exact RawSql equality, so two texts differing only in whitespace
				// become separate entries.
				var aggregation = unfilteredStatements.Where(item => item.RawSql == statement.RawSql).FirstOrDefault();
				if(aggregation == null)
				{
					aggregation = QueryAggregation.CreateFrom(statement);
					unfilteredStatements.Add(aggregation);
					unsortedStatements.Add(aggregation);
				}
				else
				{
					// Count and average are captured beforehand to tell whether the update can
					// change the sort order.
					var oldCount = aggregation.Count;
					var oldAverageDuration = aggregation.AverageDuration;
					
					aggregation.UpdateFrom(statement);

					var mustRefreshSort = oldCount != aggregation.Count ||
						oldAverageDuration != aggregation.AverageDuration;
					// If neither sortable value moved, the costly re-sort is skipped.
					if (mustRefreshSort == false) continue;

					SortBySelectedColumn();
				}
			}
		}

		/// <summary>
		/// This copies the identity fields and wraps every snapshot statement as its own entry,
		/// without the RawSql merge that UpdateFrom performs.
		/// </summary>
		public static MethodQuery CreateFrom(MethodQueriesSnapshot snapshot, FilterServiceModel filterService, ITrackingService trackingService)
		{
			var queriesByMethod = new MethodQuery(filterService, trackingService)
			{
				Name = snapshot.Name,
				FullName = snapshot.FullName,
				TypeName = snapshot.TypeName,
			};

			foreach (var statement in snapshot.Statements)
			{
				var statementEntry = QueryAggregation.CreateFrom(statement);
				queriesByMethod.unfilteredStatements.Add(statementEntry);
				queriesByMethod.unsortedStatements.Add(statementEntry);
			}
			return queriesByMethod;
		}

		public void Sort(string columnName)
		{
			// The column name is resolved to a key selector for the sorter. The sorted result then
			// becomes a new unfilteredStatements collection.
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
			unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
		}

		public void SortBySelectedColumn()
		{
			if (CurrentSort.IsUndefined == false)
			{
				unfilteredStatements = new ObservableCollection<QueryAggregation>(sorter.Sort(unfilteredStatements, CurrentSort));
				unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
			}
		}

		public void CancelSorting()
		{
			// Marking the spec undefined stops later updates from re-sorting. Insertion order is
			// then rebuilt from unsortedStatements.
			CurrentSort.IsUndefined = true;
			CurrentSort.ColumnName = "";
			unfilteredStatements = new ObservableCollection<QueryAggregation>(unsortedStatements);
			unfilteredStatements.CollectionChanged += UnfilteredStatementsOnCollectionChanged;
		}

		public void Clear()
		{
			// Both lists are emptied, but currentStatement and CurrentSort are left as they were.
			unfilteredStatements.Clear();
			unsortedStatements.Clear();
		}
	}
}
