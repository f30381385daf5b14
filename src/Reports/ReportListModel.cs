/*
 * The navigator's reports tab: the reports the current profile calls for, each polling the
 * backend's snapshot of its report while it is the active one.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;
using Action = System.Action;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public class ReportListModel : Conductor<IReport>.Collection.OneActive, INavigateItems, ISupportFiltering
	{
		public ReportListModel(BackendBridge backendBridge, FilterServiceModel filterService, ITrackingService trackingService)
		{
			DisplayName = "ANALYSIS";
		}

		protected override void OnInitialize()
		{
			if (Items.Count > 0)
				ActivateItem(Items[0]);
			base.OnInitialize();
		}

		/// <summary>
		/// Clears every report and polls each once more, so that each shows what the backend still holds.
		/// </summary>
		public void Clear()
		{
			foreach (var report in Items)
			{
				report.Clear();
				report.ForceUpdate();
			}
		}

		public void NextItem()
		{
			ActivateItem(Items.GetNext(ActiveItem));
		}

		public void PreviousItem()
		{
			ActivateItem(Items.GetPrevious(ActiveItem));
		}

		public bool FilteringSupported
		{
			get { return ActiveItem != null && ActiveItem.FilteringSupported; }
		}

		public void CallWhenFilteringSupportedChanged(Action action)
		{
		}
	}
}
