/*
 * Keeps a session's statements in a bindable list for the statements grid, and refreshes it from
 * the session model on polling ticks when the session's etag moves forward. New snapshots become
 * statement models indexed by id in a dictionary. Known ids are updated in place, and the oldest
 * entries are dropped past an optional cap. A CollectionViewSource over the same list applies the
 * filter service's predicate, and every refresh rebuilds that filter, raises StatementsChanged and
 * notifies bindings. Selection lives here as well: one pick selects a statement, several picks are
 * merged into a synthetic aggregate statement, and the summary model is chosen once from the
 * current profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Messages;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Settings;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Tracking;
using HibernatingRhinos.Profiler.Client.Statements.Cosmos;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Sessions;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class SessionStatementsModel : PollingScreen, INavigateItems
    {
	    private readonly FilterServiceModel filter;
	    private readonly ITrackingService trackingService;

	    /// <summary>
	    /// Maps a statement id to its model so Update can tell a snapshot it already holds from a
	    /// new one. Every add or removal on unfilteredStatements must be mirrored here.
	    /// </summary>
	    private readonly IDictionary<Guid, IStatementModel> statementsById =
		    new Dictionary<Guid, IStatementModel>();

	    protected readonly BindableCollection<IStatementModel> unfilteredStatements = new BindableCollection<IStatementModel>();


        /// <summary>
        /// When this has a value, Update trims the list to at most this many statements by dropping
        /// the oldest. Null means no cap.
        /// </summary>
        private readonly int? maxStatements;
        private readonly bool canJumpToSession;
        private readonly SessionItemBase sessionModel;
        private int statementCount;
        private readonly SummaryModelBase selectedSummary;
        /// <summary>
        /// Set while this class moves the selection itself, so that SelectStatements ignores the
        /// grid's selection events that follow and does not feed them back.
        /// </summary>
        private bool skipSelectionChange;
        
        private EventHandler filterOnFiltersChanged;
	    /// <summary>
	    /// Last StatementsEtag seen from the session model; TimerTicked only reloads when the
	    /// session reports a larger value or -1.
	    /// </summary>
	    private int etag;
        private ApplicationModel applicationModel;

        public SessionStatementsModel(
		    FilterServiceModel filter,
		    ITrackingService trackingService,
		    int? maxStatements,
		    bool canJumpToSession,
		    SessionItemBase sessionModel,
		    BackendBridge backendBridge
	    )
	    {
		    this.filter = filter;
		    this.trackingService = trackingService;
		    this.maxStatements = maxStatements;
            this.canJumpToSession = canJumpToSession;
		    this.sessionModel = sessionModel;

            filterOnFiltersChanged = HandleStatementsOrFiltersChanging;
		    filter.FiltersChanged += filterOnFiltersChanged;

            // The summary model is picked once, from the profile active at construction. Cosmos DB
            // sessions get the operation summary and every other profile gets the statement
            // summary.
            selectedSummary = Profile.Current is CosmosDBProfile
                ? (SummaryModelBase)new CosmosOperationSummaryModel(this, backendBridge, trackingService)
                : new StatementSummaryModel(this, backendBridge, trackingService);

            DisplayName = "STATEMENTS";
            // The view wraps the live list, so filtering and sorting in the grid never change
            // unfilteredStatements itself.
            StatementsCollection = new CollectionViewSource { Source = unfilteredStatements};
        }

        public int StatementCount
	    {
		    get { return statementCount; }
		    private set
		    {
			    statementCount = value;
                NotifyOfPropertyChange(() => StatementCount);
            }
	    }

	    public CollectionViewSource StatementsCollection { get; set; }

		public BindableCollection<IStatementModel> Statements
        {
            get { return unfilteredStatements; }
        }

        public IEnumerable<IStatementModel> FilteredStatements
	    {
		    get
		    {
			    // With a filter active, the view's predicate is run again over the full list and
			    // the result is copied. Without one, the live collection is returned as is.
			    if (StatementsCollection.View.Filter != null)
			    {
				    return Statements.Where(FilterStatements).ToList();
			    }

			    return Statements;
		    }
	    }

	    public SummaryModelBase SelectedSummary
        {
            get { return selectedSummary; }
        }

        public event Action<BindableCollection<IStatementModel>> StatementsChanged = a => { };

        public void LoadViewAction(Control ctrl)
        {
            CurrentViewControl = ctrl;
        }

        public Control CurrentViewControl { get; private set; }

        private IStatementModel selectedStatement;
        public IStatementModel SelectedStatement
        {
            get
            {
                // Lazily picks a default when nothing is selected. The choice is the first
                // filtered statement that is not a transaction, then the first filtered statement,
                // then the first one overall.
                if (selectedStatement == null &&
                     unfilteredStatements.Count > 0 &&
                     FilteredStatements.Any())
                {
                    SelectedStatement = FilteredStatements.FirstOrDefault(model => !model.IsTransaction) ??
                                        FilteredStatements.FirstOrDefault() ??
                                        unfilteredStatements[0];
                }
                return selectedStatement;
            }
            set
            {
                if (selectedStatement == value) 
                    return;

                // Clears the flag on every statement first, so that only the new selection (or,
                // for an aggregate, the members it marks afterwards) stays flagged.
                foreach (var child in Statements)
                    child.IsSelected = false;
                selectedStatement = value;

                if (selectedStatement != null)
                {
                    selectedStatement.IsSelected = true;

                    // An aggregate statement is not in the list, so it cannot become the view's
                    // current item and is not scrolled to.
                    if (selectedStatement.IsAggregate == false)
                    {
                        skipSelectionChange = true;
                        StatementsCollection.View.MoveCurrentTo(selectedStatement);

                        if (ApplicationModel.IsTrackLatestStatements && CurrentViewControl != null)
                        {
                            // Reaches the view's non-public StatementsGrid field by reflection so
                            // the selected row can be scrolled into view while latest statements
                            // are being tracked. If the field or grid is absent, nothing is
                            // scrolled.
                            FieldInfo field = CurrentViewControl.GetType().GetField("StatementsGrid", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (field != null)
                            {
                                var grid = field.GetValue(CurrentViewControl) as DataGrid;
                                grid?.ScrollIntoView(selectedStatement);
                            }
                        }
                        skipSelectionChange = false;
                    }
	                
                }

                NotifyOfPropertyChange(() => SelectedStatement);
                NotifyOfPropertyChange(() => SelectedSummary);
            }
        }



        public void Clear()
        {
            // The selection is reset before the lists are emptied so the setter still clears
            // IsSelected on the statements being removed.
            SelectedStatement = null;
            unfilteredStatements.Clear();
            statementsById.Clear();
            selectedSummary.Clear();
            HandleStatementsOrFiltersChanging(this, EventArgs.Empty);
        }

	    public void ClearExcept(ICollection<Guid> sessionIds)
	    {
		    if (SelectedStatement != null && sessionIds.Contains(SelectedStatement.SessionId) == false)
		    {
			    SelectedStatement = null;
		    }
		    // Iterates over a copy because statements are removed from the collection inside the
		    // loop.
		    foreach (var statement in unfilteredStatements.ToArray())
		    {
			    if(sessionIds.Contains(statement.SessionId))
				    continue;
			    
				unfilteredStatements.Remove(statement);
		    }

		    // The dictionary is pruned with the same session test as the list, which keeps the two
		    // in step.
		    statementsById
			    .Where(x => sessionIds.Contains(x.Value.SessionId) == false)
			    .ToArray()
			    .ForEach(pair => statementsById.Remove(pair.Key));

		    HandleStatementsOrFiltersChanging(this, EventArgs.Empty);
	    }

        public override void TimerTicked(object sender, EventArgs e)
        {
            // A finalized screen unregisters itself on its next tick instead of polling.
            if (State == PollingState.Finalized)
            {
                PollingService.UnRegister(TimerTicked);
                return;
            }

            var currentEtag = sessionModel.StatementsEtag;
            // -1 from the session model forces a reload whatever etag was last seen.
            if (currentEtag > etag ||
                currentEtag == -1)
            {
                etag = currentEtag;
                Update(sessionModel.GetStatements());
            }
            // A NotFinalized screen gets this one more pass and is then marked Finalized, so the
            // following tick unregisters it. Any other state keeps polling.
            if (State == PollingState.NotFinalized)
            {
                State = PollingState.Finalized;
            }
        }

        /// <summary>
        /// Reloads without the etag check and finalizes the same way TimerTicked does.
        /// </summary>
        public override void ForceUpdate()
        {
            Update(sessionModel.GetStatements());
            if (State == PollingState.NotFinalized)
            {
                State = PollingState.Finalized;
            }
        }

        public void Update(IEnumerable<StatementSnapshot> snapshots)
        {
            var changed = false;

            // The local iterator runs lazily and only executes while AddRange enumerates it, so
            // 'changed' is only meaningful after that call. Known ids are updated in place and are
            // never yielded.
            IEnumerable<StatementModel> NewItems()
            {
                foreach (var statementSnapshot in snapshots)
                {
                    
                    IStatementModel statementModel;
                    if (statementsById.TryGetValue(statementSnapshot.StatementId, out statementModel))
                    {
	                    changed |= statementModel.UpdateWith(statementSnapshot);
                        continue;
                    }

                    changed = true;
                    var newStatementModel = ProfilerModelsFactory.CreateStatementModel(statementSnapshot);
                    newStatementModel.CanJumpToSession = canJumpToSession;
                    yield return newStatementModel;
                    statementsById.Add(statementSnapshot.StatementId, newStatementModel);

                }
            }

            unfilteredStatements.AddRange(NewItems());

            // Drops the oldest statements from the front. For example, a cap of 100 with 130
            // statements removes the first 30 and their dictionary entries.
            if (maxStatements.HasValue && Statements.Count > maxStatements)
            {
                var statementsToRemove = Statements.Count - maxStatements.Value;
                var statements = Statements.Take(statementsToRemove).ToList();
                unfilteredStatements.RemoveRange(statements);
                foreach (var child in statements)
                {
                    statementsById.Remove(child.Id);
                }
            }

            // The filter and notifications are rebuilt only when something was added or updated.
            // NotifyOnUpdate and tracking run on every update.
            if (changed)
            {
				HandleStatementsOrFiltersChanging(this, EventArgs.Empty);
			}

            NotifyOnUpdate?.Invoke();
            TrackLatestStatement();
        }

        private void TrackLatestStatement()
        {
            if (!ApplicationModel.IsTrackLatestStatements)
            {
                return;
            }

            // Follows the newest visible statement, preferring the last non-transaction one. When
            // the filtered list is empty, the selection is left as it is.
            IStatementModel statement = FilteredStatements.LastOrDefault(model => !model.IsTransaction)
                                        ?? FilteredStatements.LastOrDefault();
            if (statement == null)
            {
                return;
            }
            skipSelectionChange = true;
            SelectedStatement = statement;
            skipSelectionChange = false;
        }

        protected override void OnActivate()
        {
            trackingService.Track("Sessions", "Statements",null);
            
            base.OnActivate();
        }

        /// <summary>
        /// Shared by construction-time filter changes and every list change. It rebuilds the view
        /// filter, hands the list to StatementsChanged subscribers, then notifies both list
        /// properties.
        /// </summary>
        private void HandleStatementsOrFiltersChanging(object sender, EventArgs eventArgs)
        {
            BuildFilteredView();

            var handler = StatementsChanged;
            if (handler != null)
	            handler(Statements);

            NotifyOfPropertyChange(() => Statements);
            NotifyOfPropertyChange(() => FilteredStatements);
        }

        private void BuildFilteredView()
        {
            // Setting Filter makes the view refresh. Resetting it to null first and assigning it
            // only when filters exist leaves the view unfiltered when the filter list is empty.
            StatementsCollection.View.Filter = null;
            if (filter.Filters.Count != 0)
            {
                StatementsCollection.View.Filter = FilterStatements;
            }

            // Reading SelectedStatement here can itself pick a default through the getter. If it
            // is still null, the view's current item is used.
            if (SelectedStatement == null)
            {
                SelectedStatement = (IStatementModel)StatementsCollection.View.CurrentItem;
            }
        }

        private bool FilterStatements(object statement)
        {
            // Every item in the view must implement IFilterableStatementSnapshot; the cast throws
            // otherwise.
            return filter.FilterStatement((IFilterableStatementSnapshot)statement);
        }

        public void NextItem()
        {
            SelectedStatement = unfilteredStatements.GetNext(SelectedStatement);
        }

        public void PreviousItem()
        {
            SelectedStatement = unfilteredStatements.GetPrevious(SelectedStatement);
        }

        public void CancelSorting(MouseButtonEventArgs e)
        {
            StatementsCollection.View.SortDescriptions.Clear();
            // Marks the mouse event handled so the click that cleared the sort is not processed
            // further by the grid.
            e.Handled = true;
        }

        public void SelectStatements(System.Collections.IList items)
        {
            if (items == null || skipSelectionChange)
                return;

            skipSelectionChange = true;
            // Sorts the picked rows by their position in the list rather than by click order. For
            // example, rows at indexes 5, 2 and 9 are combined as 2, 5, 9.
            SetSelectedStatements(items.OfType<IStatementModel>()
                .OrderBy(GetStatementIndex).ToArray());
            skipSelectionChange = false;
        }

        public int GetStatementIndex(IStatementModel statementModel)
        {
            return Statements.IndexOf(statementModel);
        }

        /// <summary>
        /// Zero items clear the selection, one selects that statement, and more build a synthetic
        /// aggregate statement whose Children are the picked statements.
        /// </summary>
        public void SetSelectedStatements(IStatementModel[] selection)
        {
            SelectedStatement?.UnrootStatement();
            

            trackingService.Track("Main", "Selection", "Statements", selection.Length);

            switch (selection.Length)
            {
                case 0:
                    {
                        SelectedStatement = null;
                        break;
                    }
                case 1:
                    {
                        SelectedStatement = selection[0];

                        break;
                    }
                default:
                    {
                        if (selection.Length > 1)
                        {
                            // Text, SQL, duration and row counts are combined through the
                            // Aggregate extension. URL and star color come from the first picked
                            // statement, and alerts, parameters and tables are left empty.
                            StatementSnapshot aggregateSnapshot = Profile.Current is CosmosDBProfile 
                                ? (StatementSnapshot)new CosmosRequestOperationSnapshot()
                                {
                                    FormattedSql = selection.Aggregate(x => x.Text),
                                    ShortSql = selection.Aggregate(x => x.ShortText),
                                    RawSql = selection.Aggregate(x => x.RawSql),
                                    CanExecuteQuery = false,
                                    IsSelectStatement = false,
                                    Url = selection[0].Url,
                                    StarColor = selection[0].StarColor,
                                    Alerts = new AlertInformation[0],
                                    Parameters = new Parameter[0],
                                    Duration = selection.Aggregate(x => x.Duration),
                                    Tables = new string[0],
                                    CountOfRows = selection.Aggregate(x => x.CountOfRows),
                                    RequestCharge = selection.Sum(x => (x as CosmosOperationModel)?.ResponseHeaders?.RequestCharge ?? 0)
                                } 
                                : new StatementSnapshot
                                {
                                    FormattedSql = selection.Aggregate(x => x.Text),
                                    ShortSql = selection.Aggregate(x => x.ShortText),
                                    RawSql = selection.Aggregate(x => x.RawSql),
                                    CanExecuteQuery = false,
                                    IsSelectStatement = false,
                                    Url = selection[0].Url,
                                    StarColor = selection[0].StarColor,
                                    Alerts = new AlertInformation[0],
                                    Parameters = new Parameter[0],
                                    Duration = selection.Aggregate(x => x.Duration),
                                    Tables = new string[0],
                                    CountOfRows = selection.Aggregate(x => x.CountOfRows),
                                };
                            var statementModel = ProfilerModelsFactory.CreateStatementModel(aggregateSnapshot);


                            statementModel.CanJumpToSession = false;
                            statementModel.Children = selection;
                            statementModel.IsAggregate = true;
                            SelectedStatement = statementModel;

                            // This must follow the SelectedStatement assignment, because the
                            // setter clears IsSelected on every statement in the list.
                            foreach (var statement in selection)
                                statement.IsSelected = true;
                        }
                        break;
                    }
            }
        }

        public void ShowAlerts()
        {
            SelectedSummary.SelectAlerts();
        }

        public void Star(StatementModel item)
        {
            if (item != null)
                item.IsStarred = !(item.IsStarred);
        }

        /// <summary>
        /// The application model is resolved from the Caliburn.Micro IoC container on first use and
        /// cached afterwards.
        /// </summary>
        private ApplicationModel ApplicationModel => applicationModel ?? (applicationModel = Caliburn.Micro.IoC.Get<ApplicationModel>());
    }
}
