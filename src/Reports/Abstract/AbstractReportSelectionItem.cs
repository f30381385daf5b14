/*
 * One report row that owns a list of child entries and shows them through a filtered, sortable
 * view. The constructor wraps unfilteredItems in a CollectionViewSource and subscribes to the
 * filter service's FiltersChanged, so the view's filter is set again whenever the filters change.
 * UnfilteredItems always exposes the full list, whatever the filter hides. Navigation moves the
 * view's current entry and stops at both ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Reports.Abstract
{
	public abstract class AbstractReportSelectionItem<T> : SelectionBase, INavigateItems
	{
		private readonly FilterServiceModel filterService;
		private readonly ITrackingService trackingService;
		protected readonly BindableCollection<T> unfilteredItems = new BindableCollection<T>();
		private readonly EventHandler filterServiceOnFiltersChanged;

		protected AbstractReportSelectionItem(FilterServiceModel filterService, ITrackingService trackingService)
		{
			this.filterService = filterService;
			this.trackingService = trackingService;
			filterServiceOnFiltersChanged = (sender, args) => ApplyFilters();
			
			this.filterService.FiltersChanged += filterServiceOnFiltersChanged;
			
			ReportItemsCollection = new CollectionViewSource { Source = unfilteredItems };
			// This must run after ReportItemsCollection is assigned, because ApplyFilters reads
			// its View.
			ApplyFilters();
		}

		public CollectionViewSource ReportItemsCollection { get; set; }

		public ObservableCollection<T> UnfilteredItems
		{
			get { return unfilteredItems; }
		}

		public void NextItem()
		{
			if (ReportItemsCollection.View.MoveCurrentToNext() == false)
				ReportItemsCollection.View.MoveCurrentToLast();
		}

		public void PreviousItem()
		{
			if (ReportItemsCollection.View.MoveCurrentToPrevious() == false)
				ReportItemsCollection.View.MoveCurrentToFirst();
		}


		private void ApplyFilters()
		{
			// With no filters the predicate stays null and every entry is shown. Otherwise each
			// entry is tested by filterService.FilterReportItem.
			ReportItemsCollection.View.Filter = null;
			if (filterService.Filters.Count > 0)
			{
				ReportItemsCollection.View.Filter = FilterStatements;
			}
		}

		private bool FilterStatements(object statement)
		{
			return filterService.FilterReportItem(statement);
		}

		public void Clear()
		{
			unfilteredItems.Clear();
		}

		/// <summary>
		/// Removing all sort descriptions puts the view back in insertion order. Marking the mouse
		/// event handled stops it from travelling further.
		/// </summary>
		public void CancelSorting(MouseButtonEventArgs e)
		{
			ReportItemsCollection.View.SortDescriptions.Clear();
			e.Handled = true;
		}
	}
}
