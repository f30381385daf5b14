/*
 * The navigator's reports tab: the reports the current profile calls for, each polling the
 * backend's snapshot of its report while it is the active one.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Tracking;
using Action = System.Action;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	/// <summary>
	/// Holds the report models and keeps at most one of them active. The first item in Items starts
	/// active, and NextItem and PreviousItem step through the reports in that order.
	/// </summary>
	public class ReportListModel : Conductor<IReport>.Collection.OneActive, INavigateItems, ISupportFiltering
	{
		public ReportListModel(BackendBridge backendBridge, FilterServiceModel filterService, ITrackingService trackingService)
		{
			DisplayName = "ANALYSIS";
			var reports = backendBridge.Reports;
			// CosmosDB profiles get the request reports and every other profile gets the query
			// reports, six each. Every report receives its backend report's GetReportSnapshot
			// method to fetch its own data, plus the shared filter and tracking services.
			if (Profile.Current is CosmosDBProfile)
				Items.AddRange(new IReport[]
				{
					new ExpensiveRequestsModel(reports.ExpensiveRequests.GetReportSnapshot, filterService, trackingService),
					new RequestsByUrlModel(reports.RequestsByUrl.GetReportSnapshot, filterService, trackingService),
					new RequestsByMethodModel(reports.RequestsByMethod.GetReportSnapshot, filterService, trackingService),
					new RequestsByCollectionModel(reports.RequestsByCollection.GetReportSnapshot, filterService, trackingService),
					new RequestsByConsistencyLevelModel(reports.RequestsByConsistencyLevel.GetReportSnapshot, filterService, trackingService),
					new RequestsByAlertsModel(reports.RequestsByAlert.GetReportSnapshot, filterService, trackingService)
				});
			else
				Items.AddRange(new IReport[]
				{
					new UniqueQueriesModel(reports.UniqueQueries.GetReportSnapshot, filterService, trackingService),
					new QueriesByMethodModel(reports.QueriesByMethod.GetReportSnapshot, filterService, trackingService),
					new QueriesByUrlModel(reports.QueriesByUrl.GetReportSnapshot, filterService, trackingService),
					new QueriesByIsolationLevelModel(reports.QueriesByIsolationLevel.GetReportSnapshot, filterService, trackingService),
					new QueriesByTableModel(reports.QueriesByTable.GetReportSnapshot, filterService, trackingService),
					new QueriesByAlertModel(reports.QueriesByAlert.GetReportSnapshot, filterService, trackingService)
				});
		}

		protected override void OnInitialize()
		{
			// The guard keeps an empty list from throwing on Items[0], though the constructor
			// always adds six reports.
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
				// ForceUpdate must come after Clear, because the other order would fetch the data
				// and then wipe it.
				report.ForceUpdate();
			}
		}

		public void NextItem()
		{
			// GetNext and GetPrevious pick the neighbour of the active report. Under the
			// one-active conductor, activating that report deactivates the current one.
			ActivateItem(Items.GetNext(ActiveItem));
		}

		public void PreviousItem()
		{
			ActivateItem(Items.GetPrevious(ActiveItem));
		}

		public bool FilteringSupported
		{
			// False while no report is active; otherwise the active report decides whether
			// filtering applies.
			get { return ActiveItem != null && ActiveItem.FilteringSupported; }
		}

		public void CallWhenFilteringSupportedChanged(Action action)
		{
		}
	}
}
