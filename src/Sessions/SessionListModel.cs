/*
 * Keeps the profiler's session list as a Caliburn conductor over session items, with the
 * recent-statements screen activated first and used as the fallback active item. Sessions come in
 * through Add and leave through RemoveSelection, Clear or ClearExcept, and each of these keeps
 * TotalRequestCharge in step with the items added or removed. The list is shown through a
 * CollectionViewSource over Items that can be filtered by the shared filter service and grouped by
 * scope. Selecting one item makes it active, while selecting several wraps them in a
 * MultiSessionSelection that becomes active but is kept out of Items. Export methods first tick
 * every item's timers so that statements and statistics are current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding.Cosmos;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Controls;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Events;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions.SessionListViews;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Action = System.Action;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionListModel : Conductor<ISessionItem>.Collection.OneActive, 
		INavigateItems, ISupportFiltering, IHandle<ActiveSessionItemChanged>
	{
		private readonly RecentStatementsModel recentStatements;
		private readonly FilterServiceModel filterService;
		private readonly ITrackingService trackingService;
		private readonly IWindowManager windowManager;
		private readonly IEventAggregator eventAggregator;
		private readonly BackendBridge backendBridge;
		private bool _isGrouping;
		/// <summary>
		/// Stays null until ExpandAll or CollapseAll sets it, so a bound view can tell "never set"
		/// apart from expanded or collapsed.
		/// </summary>
		private bool? _isAllCollapsed;
		/// <summary>
		/// Running sum of the request charges of the sessions added; sessions without a charge add
		/// nothing.
		/// </summary>
		private double totalRequestCharge;

		public SessionListModel(RecentStatementsModel recentStatements, FilterServiceModel filterService, ITrackingService trackingService, IWindowManager windowManager, IEventAggregator eventAggregator, BackendBridge backendBridge)
		{
			DisplayName = Profile.Current.Translate("[[sessions]]", true).ToUpper();
			this.recentStatements = recentStatements;
			this.filterService = filterService;
			this.trackingService = trackingService;
			this.windowManager = windowManager;
			this.eventAggregator = eventAggregator;
			this.backendBridge = backendBridge;
			// Every change to the filter set rebuilds the view filter.
			this.filterService.FiltersChanged += (sender, args) => ApplyFilters();
			// Registers this model so that Handle(ActiveSessionItemChanged) is called.
			this.eventAggregator.Subscribe(this);
			// The view wraps Items, so filtering and grouping act on the view and leave the
			// underlying collection unchanged.
			SessionCollection = new CollectionViewSource { Source = Items };
		}

		/// <summary>
		/// Counts the items in the view, after filtering, and enumerates the view again on each
		/// read.
		/// </summary>
		public int Count => SessionCollection.View.Cast<object>().Count();

		protected override void OnInitialize()
		{
			// Activating the recent-statements screen adds it to the empty Items collection, so it
			// becomes the first item, which ClearExcept relies on.
			ActivateItem(recentStatements);
			base.OnInitialize();
		}

		public bool IsGrouping
		{
			get { return _isGrouping; }
			set
			{
				_isGrouping = value;
				NotifyOfPropertyChange(() => IsGrouping);
			}
		}

		public void ToggleScopes()
		{
			// Acts as a toggle: if any grouping is present it is all removed, otherwise the
			// sessions are grouped by their ScopeName property.
			if (SessionCollection.View.GroupDescriptions.Count > 0)
			{
				SessionCollection.View.GroupDescriptions.Clear();
				IsGrouping = false;
				return;
			}
			SessionCollection.View.GroupDescriptions.Add(new PropertyGroupDescription("ScopeName"));
			IsGrouping = true;
		}

		public void ExpandAll()
		{
			IsAllCollapsed = false;
		}

		public void CollapseAll()
		{
			IsAllCollapsed = true;
		}

		public void Clear()
		{
			// Items.Clear also removes the recent-statements screen, so it is cleared and then
			// activated again to restore it as the first, active item.
			Items.Clear();
			recentStatements.Clear();
			// With no sessions left, the total is reset to 0 rather than reduced session by
			// session.
			TotalRequestCharge = 0;
			ActivateItem(recentStatements);
		}

		public CollectionViewSource SessionCollection { get; set; }

		public void ClearExcept(Guid[] sessionIds)
		{
			// An empty id list means that nothing is kept, so it behaves like Clear.
			if (sessionIds.Any() == false)
			{
				Clear();
				return;
			}
			// Skip(1) keeps the first item, the recent-statements screen. ToArray takes a
			// snapshot, because Items is changed inside the loop.
			foreach (var sessionItem in Items.Skip(1).ToArray())
			{
				if (sessionIds.Contains(sessionItem.Id) == false)
				{
					Items.Remove(sessionItem);
					if (sessionItem is IHasRequestCharge)
					{
						var cosmosSession = (IHasRequestCharge) sessionItem;
						// A session without a charge subtracts 0, which matches Add, where it
						// added nothing.
						TotalRequestCharge -= cosmosSession.RequestCharge ?? 0;
					}
				}
			}
			// Prunes the recent-statements screen to the same set of session ids.
			recentStatements.ClearExcept(sessionIds);

		}

		public void Star(SessionModel item)
		{
			if (item == null) return;

			item.IsStarred = !item.IsStarred;
		}

		public bool CanStar(ISessionItem item)
		{
			return item is SessionModel;
		}

		public bool CanRemoveSelection
		{
			// The recent-statements screen can never be removed, so there is nothing to remove
			// when it is active.
			get { return ActiveItem != null && ActiveItem != recentStatements; }
		}

		public void RemoveSelection()
		{
			if (CanRemoveSelection == false)
				return;
			trackingService.Track("Sessions", "Remove");
			var sessionModel = ActiveItem as SessionModel;
			if (sessionModel != null)
			{
				// Only SessionModel items lower the total. Other items, such as a multi-session
				// selection, are removed without changing it.
				if (sessionModel.RequestCharge.HasValue)
				{
					TotalRequestCharge -= sessionModel.RequestCharge.Value;
				}
			}
			// When RemoveFrom yields null, the recent-statements screen becomes active again, so
			// the list always has an active item.
			ActiveItem = ActiveItem.RemoveFrom(Items) ?? recentStatements;
			
		}

		public void NextItem()
		{
			ActiveItem = NavigationManager.GetNext(Items, ActiveItem);
		}

		public void PreviousItem()
		{
			ActiveItem = NavigationManager.GetPrevious(Items, ActiveItem);
		}

		protected override void ChangeActiveItem(ISessionItem newItem, bool closePrevious)
		{
			try
			{
				base.ChangeActiveItem(newItem, closePrevious);
			}
			catch (Exception ex)
			{
				// Only exceptions whose message starts with this text are swallowed; any other
				// exception is rethrown and the rest of the method is skipped.
				if (ex.Message.StartsWith("No target found for method") == false)
					throw;
			}
			// A multi-session selection is not in Items, so it is not pushed into the list view's
			// selected item.
			if ((newItem is MultiSessionSelection) == false)
			{
				var sessionListView = GetView("Master") as Master;
				if (sessionListView != null)
				{
					sessionListView.Items.SelectedItem = newItem;
				}
			}
			// FilteringSupported is read from the active item, so it changes whenever the active
			// item changes.
			NotifyOfPropertyChange(() => FilteringSupported);
		}

		public JArray ExportToJson()
		{
			foreach (var sessionItem in Items)
			{
				// Ticking the timers by hand brings statements and statistics up to date before
				// they are read.
				sessionItem.Items.Apply(x => x.TimerTicked(this, EventArgs.Empty));
				sessionItem.SessionStatements.TimerTicked(this, EventArgs.Empty);
			}
			// Only SessionModel items are exported. Duration is written in seconds with three
			// decimals, so 1.5 s becomes "1.500". A missing request charge is written as null.
			return new JArray(
				from SessionModel x in
					Items.Where(x => x is SessionModel)
				select
					new JObject(
						new JProperty(Profile.Current.Translate("[[session]]"), Profile.Current.Translate(x.DisplayName, true)),
						new JProperty(Profile.Current.Translate("[[statementCount]]"), x.Statistics.NumberOfStatements),
						new JProperty("duration", x.Duration.TotalSeconds.ToString("0.000")),
						new JProperty("requestCharge", x.RequestCharge?.ToString("0.00")),
						new JProperty(Profile.Current.Translate("[[queries]]"), new JArray(from y in x.SessionStatements.Statements
							select AddExtensionTypes(new JObject(
								new JProperty("averageDuration", y.Duration.Value),
								new JProperty("count", FormatAsCommaSeparatedList(y.CountOfRows)),
								new JProperty(Profile.Current.Translate("[[formattedSql]]"), y.Text),
								new JProperty(Profile.Current.Translate("[[shortSql]]"), y.ShortText)), y))))
						);
		}

		private static JObject AddExtensionTypes(JObject statementJson, IStatementModel statement)
		{
			// Cosmos operations get their operation, resource, container and charge fields. Every
			// other statement gets its cached and DDL flags instead.
			var cosmosOperation = statement as CosmosOperationModel;
			if (cosmosOperation != null)
			{
				statementJson.Add(new JProperty("operationType", cosmosOperation.OperationType.ToString()));
				statementJson.Add(new JProperty("resourceType", cosmosOperation.ResourceType.ToString()));
				statementJson.Add(new JProperty("containerName", cosmosOperation.CollectionName));
				statementJson.Add(new JProperty("averageRequestCharge", cosmosOperation.RequestCharge));
			}
			else
			{
				statementJson.Add(new JProperty("isCached", statement.IsCached));
				statementJson.Add(new JProperty("isDdl", statement.IsDDL));
			}
			return statementJson;
		}

		public string ExportToJsonString()
		{
			var jsonObject = ExportToJson();
			var textWriter = new StringWriter();
			jsonObject.WriteJson(textWriter);
			return textWriter.GetStringBuilder().ToString();
		}

		public XElement Export()
		{
			foreach (var sessionItem in Items)
			{
				sessionItem.Items.Apply(x => x.TimerTicked(this, EventArgs.Empty));
				sessionItem.SessionStatements.TimerTicked(this, EventArgs.Empty);
			}
			// Unlike the JSON export, the XML export includes every item, including the
			// recent-statements screen.
			return new XElement(ReportBase.Namespace + Profile.Current.Translate("[[sessions]]"), 
				from x in Items
				select new XElement(ReportBase.Namespace + Profile.Current.Translate("[[session]]"), new XAttribute("name", Profile.Current.Translate(x.DisplayName, true)),
					new XAttribute(Profile.Current.Translate("[[statementCount]]"), x.SessionStatements.StatementCount),
					new XElement(ReportBase.Namespace + Profile.Current.Translate("[[queries]]"), from y in x.SessionStatements.Statements
						select y.ToXml())));
		}

		private static string FormatAsCommaSeparatedList(IEnumerable<int> nums)
		{
			// Row counts 3 and 5 become "3, 5"; an empty sequence gives an empty string.
			return String.Join(", ", nums.Select(i => i.ToString()).ToArray());
		}


		public void SelectSessions(IList items)
		{
			if(items == null)
				return;
			// Sorting by position in Items makes the selection follow list order, not click order.
			// An item that is not in Items gets index -1 and sorts first.
			var sessionItems = items.OfType<ISessionItem>().OrderBy(GetStatementIndex);

			// Every session is deselected first, so only the new selection ends up flagged.
			foreach (var item in Items.OfType<SessionModel>())
			{
				item.IsSelected = false;
			}
			SetSelectedSessions(sessionItems.ToArray());
		}

		public int GetStatementIndex(ISessionItem sessionItem)
		{
			return Items.IndexOf(sessionItem);
		}

		public void SetSelectedSessions(ISessionItem[] selection)
		{
			trackingService.Track("Main", "Selection", "Sessions", selection.Length);
			switch (selection.Length)
			{
				case 0:
					ActiveItem = null;
					break;
				case 1:
					// When the active item has tabs, the tab with the same DisplayName is
					// activated in the new session, or its first tab if no name matches, so the
					// detail view stays on the same kind of tab.
					var conductor = ActiveItem as Conductor<PollingScreen>.Collection.OneActive;
					if (conductor != null)
					{
						var activeItem = conductor.Items.FirstOrDefault(screen => screen.IsActive);
						if (activeItem != null)
						{
							var newActiveItem = selection[0].Items.FirstOrDefault(screen => screen.DisplayName == activeItem.DisplayName) ??
											 selection[0].Items.FirstOrDefault();
							selection[0].ActivateItem(newActiveItem);
						}
					}
					selection[0].IsSelected = true;
					ActiveItem = selection[0];
					break;
				default:
					// Items that are not SessionModel are left out of the aggregate.
					var sessions = selection.OfType<SessionModel>().ToArray();
					var newActiveScreen = new MultiSessionSelection(filterService, trackingService, sessions, backendBridge, eventAggregator)
					{
						IsSelected = true
					};
					trackingService.Track("Sessions", "Aggregate Sessions");
					ActiveItem = newActiveScreen;
					// Setting ActiveItem adds the aggregate to Items, and removing it again keeps
					// it out of the list while it stays active.
					Items.Remove(ActiveItem);
					break;
			}
			// Each of these Can properties depends on the type of the active item, so all of them
			// are raised after a selection change.
			NotifyOfPropertyChange(() => CanDiffSessions);
			NotifyOfPropertyChange(() => CanRenameSession);
			NotifyOfPropertyChange(() => CanSeparateSession);
			NotifyOfPropertyChange(() => CanRemoveSelection);
		}

		public void DiffSessions()
		{
			var diffableSelection = ActiveItem as IDiffableSelection;
			if (diffableSelection == null)
				return;
			var result = new SessionDiffGenerator(diffableSelection.First, diffableSelection.Second).Generate();
			trackingService.Track("Sessions", "Diff");
			windowManager.ShowDialog(new SessionDiffModel(result,
								  diffableSelection.First.DisplayName,
								  diffableSelection.Second.DisplayName));
		}

		public bool CanDiffSessions
		{
			get
			{
				// The recent-statements screen is excluded here even if it implements
				// IDiffableSelection.
				if (ActiveItem is RecentStatementsModel)
					return false;
				var diffableSelection = ActiveItem as IDiffableSelection;
				return diffableSelection != null && diffableSelection.CanDiff;
			}
		}

		public void ShowAlerts()
		{
			ActiveItem.SessionStatements.ShowAlerts();
		}

		public void ApplyFilters()
		{
			// The filter is reset first, so an empty filter set leaves every item visible.
			SessionCollection.View.Filter = null;
			if (filterService.Filters.Count != 0)
			{
				// Some filters need statements loaded before they can judge a session, so every
				// item is forced to load its statements when any such filter is present.
				if (filterService.Filters.Any(filter => filter.ShouldForceLoadStatementsBeforeSessionsIsFiltered))
				{
					foreach (var item in Items)
					{
						item.SessionStatements.ForceUpdate();
					}
				}
				SessionCollection.View.Filter = FilterSession;
			}
		}

		private bool FilterSession(object session)
		{
			// Items that are not sessions, such as the recent-statements screen, always pass the
			// filter.
			return session is SessionModel == false
				   ||
			       filterService.FilterSession((SessionModel)session);
		}

		public void RenameSession()
		{
			trackingService.Track("Sessions", "Rename");
			var sessionRename = IoC.Get<SessionRenameModel>();
			// If the active item is not a SessionModel, null is passed to the rename model.
			sessionRename.SetSessionToRename(ActiveItem as SessionModel);
			Dialog.Show(sessionRename);
		}

		public bool CanRenameSession
		{
			get { return ActiveItem is SessionModel; }
		}


		public void SeparateSession()
		{
			trackingService.Track("Sessions", "Separate");
			var sessionItem = ActiveItem as SessionModel;
			if (sessionItem == null)
				return;
			// Flips the separator on the active session on each call.
			sessionItem.HasSeparator ^= true;
		}

		public bool CanSeparateSession
		{
			get { return ActiveItem is SessionModel; }
		}

		public void RenameScope()
		{

		}

		public void RemoveScope()
		{
		}

		public bool FilteringSupported
		{
			get { return ActiveItem != null && ActiveItem.FilteringSupported; }
		}

		public IEnumerable<SessionModel> Sessions => Items.OfType<SessionModel>();

		public void CallWhenFilteringSupportedChanged(Action action)
		{
		}

		public void Handle(ActiveSessionItemChanged message)
		{
			// Only with active filters can this flag matter, so no notification is raised
			// otherwise.
			if (filterService.Filters.Count > 0)
				NotifyOfPropertyChange(() => FilteringSupported);
		}

		public void Add(SessionModel model)
		{
			Items.Add(model);
			// Mirrors the removal paths: a session without a charge leaves the total unchanged.
			if (model.RequestCharge != null)
			{
				TotalRequestCharge += model.RequestCharge.Value;
			}
		}

		public bool? IsAllCollapsed
		{
			get { return _isAllCollapsed; }
			set
			{
				_isAllCollapsed = value;
				NotifyOfPropertyChange(() => IsAllCollapsed);
			}
		}

		/// <summary>
		/// Callers add to and subtract from this total, and each write raises a change notification
		/// for bound views.
		/// </summary>
		public double TotalRequestCharge
		{
			get { return totalRequestCharge; }
			set
			{
				totalRequestCharge = value;
				NotifyOfPropertyChange(() => TotalRequestCharge);
			}
		}
	}
}
