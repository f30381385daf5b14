/*
 * Keeps a live list of report items built from snapshots. Update passes the snapshots to the
 * subclass's UpdateExistingAndYieldNew, which changes matching items in place and yields only new
 * ones. Update then appends those to Items and raises NotifyOnUpdate. ReportCollectionView wraps
 * Items and is refreshed on every change to it, and NextItem and PreviousItem move its current
 * item, stopping at the ends. Clear empties each item's own list before emptying Items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Properties;
using HibernatingRhinos.Profiler.Client.Tracking;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Reports.Abstract
{
	public abstract class AbstractReportModel<TSnapshot, TReportItem, TReportSelection> :
		ReportBase<IEnumerable<TSnapshot>>, INavigateItems
		where TReportItem : AbstractReportSelectionItem<TReportSelection>
		where TReportSelection : SelectionBase
	{
		protected readonly FilterServiceModel filterService;

		protected abstract IEnumerable<TReportItem>
			UpdateExistingAndYieldNew(
			IEnumerable<TSnapshot> snapshots);

		public readonly BindableCollection<TReportItem> Items = new BindableCollection<TReportItem>();

		public void NextItem()
		{
			// If the move falls off the end, the current item goes back to the last one, so
			// repeated calls stay on the last item.
			if (ReportCollectionView.MoveCurrentToNext() == false)
				ReportCollectionView.MoveCurrentToLast();
		}

		public void PreviousItem()
		{
			if (ReportCollectionView.MoveCurrentToPrevious() == false)
				ReportCollectionView.MoveCurrentToFirst();
		}

		public CollectionView ReportCollectionView { get; set; }

		public AbstractReportModel(
			Func<IEnumerable<TSnapshot>> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
			: base(trackingService, getSnapshot)
		{
			this.filterService = filterService;

			ReportCollectionView = new ListCollectionView(Items);
			// The view is rebuilt whenever Items changes, so the displayed rows follow additions
			// and Clear.
			Items.CollectionChanged += (s, e) => ReportCollectionView.Refresh();
		}

		public override bool FilteringSupported { get { return true; } }

		protected override void Update(IEnumerable<TSnapshot> snapshots)
		{
			var itemsToAdd = UpdateExistingAndYieldNew(snapshots);
			// The subclasses shown return iterators, so matching items are updated only while
			// AddRange enumerates this sequence.
			Items.AddRange(itemsToAdd);
			if (NotifyOnUpdate != null)
				NotifyOnUpdate();
		}

		public override void Clear()
		{
			// Each item's entries are emptied first, then the rows themselves are removed.
			foreach (var unfilteredItem in Items)
			{
				unfilteredItem.Clear();
			}
			Items.Clear();
		}
	}
}
