/*
 * Backs the expensive operations report, which shows two ExpensiveRequests lists, one for duration
 * and one for request charge, through a CollectionViewSource over an ObservableCollection. Update
 * passes each snapshot's two lists to the matching ExpensiveRequests and then calls NotifyOnUpdate
 * if it is set. FiltersChanged from the shared FilterServiceModel re-runs ApplyFilters on the
 * view. Both exports read UnfilteredItems, so they ignore active filters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.BackEnd.Reports;
using HibernatingRhinos.Profiler.BackEnd.Reports.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public class ExpensiveRequestsModel : ReportBase<ExpensiveRequestsSnapshot>, INavigateItems
    {
        private readonly FilterServiceModel filterService;
        private EventHandler filterServiceOnFiltersChanged;
        private ExpensiveRequests requestsByDuration;
        private ExpensiveRequests requestsByRequestCharge;

        public ExpensiveRequestsModel(Func<ExpensiveRequestsSnapshot> getSnapshot, FilterServiceModel filterService, ITrackingService trackingService)
            : base(trackingService, getSnapshot)
        {
            this.filterService = filterService;
            DisplayName = "Expensive Operations";
            requestsByDuration = new ExpensiveRequests("Duration", filterService, trackingService);
            requestsByRequestCharge = new ExpensiveRequests("Request Charge", filterService, trackingService);
            // This order sets the order of the entries in the view, with Duration at position 0
            // and Request Charge at position 1.
            ExpensiveRequests = new ObservableCollection<ExpensiveRequests> { requestsByDuration, requestsByRequestCharge };
            ExpensiveRequestsCollection = new CollectionViewSource { Source = ExpensiveRequests };
            filterServiceOnFiltersChanged = OnFiltersChanged;
            filterService.FiltersChanged += filterServiceOnFiltersChanged;
            // Runs once at construction so that filters already in the service apply before any
            // FiltersChanged event fires.
            ApplyFilters();
        }

        /// <summary>
        /// MoveCurrentToNext returns false after stepping past the last entry, which leaves no
        /// current item. Moving back to the last entry keeps the selection there: with two lists at
        /// position 1, Next stays at position 1.
        /// </summary>
        public void NextItem()
        {
            if (ExpensiveRequestsCollection.View.MoveCurrentToNext() == false)
                ExpensiveRequestsCollection.View.MoveCurrentToLast();
        }

        /// <summary>
        /// MoveCurrentToPrevious returns false after stepping before the first entry, so the
        /// selection goes back to the first list instead of none.
        /// </summary>
        public void PreviousItem()
        {
            if (ExpensiveRequestsCollection.View.MoveCurrentToPrevious() == false)
                ExpensiveRequestsCollection.View.MoveCurrentToFirst();
        }

        public ObservableCollection<ExpensiveRequests> ExpensiveRequests { get; private set; }
        public CollectionViewSource ExpensiveRequestsCollection { get; set; }

        /// <summary>
        /// Empties both lists but keeps the two list objects in the collection.
        /// </summary>
        public override void Clear()
        {
            foreach (var expensiveRequest in ExpensiveRequests)
            {
                expensiveRequest.Clear();
            }
            // An empty property name tells WPF bindings that every property of the model may have
            // changed.
            NotifyOfPropertyChange(string.Empty);
            NotifyOfPropertyChange(() => ExpensiveRequests);
        }

        /// <summary>
        /// The filter is reset first so that an emptied filter set drops the old predicate. With no
        /// filters the view stays unfiltered and FilterStatements is never called. The view's items
        /// are the two ExpensiveRequests objects, so the predicate judges whole lists.
        /// </summary>
        private void ApplyFilters()
        {
            ExpensiveRequestsCollection.View.Filter = null;
            if (filterService.Filters.Count == 0)
                return;
            ExpensiveRequestsCollection.View.Filter = FilterStatements;
        }

        private bool FilterStatements(object statement)
        {
            return filterService.FilterReportItem(statement);
        }

        private void OnFiltersChanged(object sender, EventArgs args)
        {
            ApplyFilters();
        }

        /// <summary>
        /// Each list syncs itself: it drops the entries missing from its snapshot list, updates the
        /// matches and appends the new ones.
        /// </summary>
        protected override void Update(ExpensiveRequestsSnapshot snapshot)
        {   
            requestsByDuration.UpdateFrom(snapshot.ExpensiveRequestsByDuration);
            requestsByRequestCharge.UpdateFrom(snapshot.ExpensiveRequestsByRequestCharge);
            if (NotifyOnUpdate != null)
                NotifyOnUpdate();
        }

        public override bool FilteringSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Builds an expensive-operations root with two type elements, Duration and then Request
        /// Charge. Each holds one operation element per unfiltered item, with its count, both
        /// averages and its request text.
        /// </summary>
        public override XElement ExportReportToXml()
        {
            var ns = ReportBase.Namespace;
            var expensiveOpsName = ns + "expensive-operations";

            var durationElements = requestsByDuration.UnfilteredItems
                .Select(x => new XElement(ns + "operation",
                    new XAttribute("count", x.Count),
                    x.AverageDuration.ToXml("average-duration"),
                    x.AverageRequestCharge.ToXml("average-request-charge"),
                    new XElement(ns + "short-operation-info", x.ShortRequestInfo),
                    new XElement(ns + "formatted-operation-info", x.FormattedRequestInfo)
                ));

            var rcElements = requestsByRequestCharge.UnfilteredItems
                .Select(x => new XElement(ns + "operation",
                    new XAttribute("count", x.Count),
                    x.AverageDuration.ToXml("average-duration"),
                    x.AverageRequestCharge.ToXml("average-request-charge"),
                    new XElement(ns + "short-operation-info", x.ShortRequestInfo),
                    new XElement(ns + "formatted-operation-info", x.FormattedRequestInfo)
                ));

            return new XElement(
                expensiveOpsName,
                new XElement(ns + "type", new XAttribute("type", "Duration"), durationElements),
                new XElement(ns + "type", new XAttribute("type", "Request Charge"), rcElements)
            );
        }

        public override string JsonReportName
        {
            get { return "expensiveOperations"; }
        }

        /// <summary>
        /// Produces a JSON array of two objects, Duration and then Request Charge. Each has a type
        /// name and an array of per-item objects under a key returned by Profile.Current.Translate.
        /// </summary>
        public override JContainer ExportReportToJson()
        {
            var byDurationContainer = new JObject();
            byDurationContainer.Add(new JProperty("type", "Duration"));
            byDurationContainer.Add(new JProperty(Profile.Current.Translate("[[queries]]",false),
                requestsByDuration.UnfilteredItems.Select(x => new JObject(
                    new JProperty("averageDuration", x.AverageDuration),
                    new JProperty("averageRequestCharge", x.AverageRequestCharge),
                    new JProperty("operationType", x.RequestType.ToString()),
                    new JProperty("count", x.Count),
                    new JProperty("shortSql", x.ShortRequestInfo),
                    new JProperty("formattedSql", x.FormattedRequestInfo)
                ))));

            var byRuContainer = new JObject();
            byRuContainer.Add(new JProperty("type", "Request Charge"));
            byRuContainer.Add(new JProperty(Profile.Current.Translate("[[queries]]",false),
                requestsByRequestCharge.UnfilteredItems.Select(x => new JObject(
                    new JProperty("averageDuration", x.AverageDuration),
                    new JProperty("averageRequestCharge", x.AverageRequestCharge),
                    new JProperty("operationType", x.RequestType.ToString()),
                    new JProperty("count", x.Count),
                    new JProperty(Profile.Current.Translate("[[shortSql]]",false), x.ShortRequestInfo),
                    new JProperty(Profile.Current.Translate("[[formattedSql]]",false), x.FormattedRequestInfo)
                ))));

            return new JArray(byDurationContainer, byRuContainer);
        }


        /// <summary>
        /// Clearing every sort description returns the view to source order, and marking the event
        /// handled stops further routing to ordinary handlers.
        /// </summary>
        public void CancelSorting(MouseButtonEventArgs e)
        {
            ExpensiveRequestsCollection.View.SortDescriptions.Clear();
            e.Handled = true;
        }
    }
}
