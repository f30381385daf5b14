/*
 * Polls one session's statement snapshots and exposes them as a filtered, sortable list of
 * statement models. Update, called by the polling base with each batch, creates a StatementModel
 * for each unseen StatementId and lets known models apply their snapshot. Only when something was
 * added or reported changed does it rebuild the filtered view and raise StatementsChanged. The
 * view is built from unfilteredStatements in arrival order; Sort reorders the existing view
 * instead of rebuilding it, and CancelSorting rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public class StatementsChangedEventArgs : EventArgs
	{
		public bool HasPolledForStatements { get; set; }
	}


	public class SessionStatements : SessionPollingBase<IEnumerable<StatementSnapshot>>, IExposeSelectableStatements
	{
		private readonly FilterServiceModel filter;
        private readonly ApplicationModel applicationModel;
        private readonly IList<IStatementModel> unfilteredStatements;
		/// <summary>
		/// Indexes models by StatementId, so each polled snapshot finds its model without scanning
		/// the list; every model in unfilteredStatements is registered here.
		/// </summary>
		private readonly IDictionary<Guid, IStatementModel> statementsById = new Dictionary<Guid, IStatementModel>();
		private readonly Sorter<IStatementModel> sorter;
	    private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
		private IStatementModel selectedStatement;

		public SessionStatements(Session session, FilterServiceModel filter, ApplicationModel applicationModel, Func<Session, IEnumerable<StatementSnapshot>> getSnapshot) 
            : base(getSnapshot, session)
		{
			this.filter = filter;
            this.applicationModel = applicationModel;
			unfilteredStatements = new List<IStatementModel>();
			sorter = new Sorter<IStatementModel>();
            columnResolvers =new ColumnResolversRegistry<IStatementModel>();
            columnResolvers.Register("ShortSql", x => new KeyValuePair<string, object>("ShortSql", x.ShortText));
            columnResolvers.Register("RowCount", x => new KeyValuePair<string, object>("RowCount", x.CountOfRows));
            columnResolvers.Register("Duration", x => new KeyValuePair<string, object>("Duration", x.Duration));
            columnResolvers.Register("Alerts", x => new KeyValuePair<string, object>("Alerts", x.Alerts));
            CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService) { Direction = System.ComponentModel.ListSortDirection.Descending };
		}

		public int StatementCount { get; private set; }

		/// <summary>
		/// Builds the view lazily on first read and returns a copy, so callers cannot reorder or
		/// trim filteredView.
		/// </summary>
		public List<IStatementModel> Statements
		{
			get
			{
				if (filteredView == null)
					BuildFilteredView();

				return new List<IStatementModel>(filteredView);
			}
		}

		public IStatementModel SelectedStatement
		{
			get
			{
				// The default selection is the first statement in arrival order, not the first
				// filtered or sorted one, and it goes through the setter.
				if (selectedStatement == null && unfilteredStatements.Count > 0)
					SelectedStatement = unfilteredStatements[0];
				return selectedStatement;
			}
			set
			{
				// Changes are ignored while this view is not itself selected, so a default picked
				// at that time leaves the selection null until a later read.
				if (IsSelected == false)
					return;

				if (selectedStatement == value)
					return;

				// Clears the flag on every statement, not only on the previous selection, so at
				// most one statement stays marked.
				foreach (var statement in unfilteredStatements)
				{
					statement.IsSelected = false;
				}

				selectedStatement = value;

				if (selectedStatement != null)
					selectedStatement.IsSelected = true;
			}
		}

        public SortSpecification<IStatementModel> CurrentSort { get; set; }

		/// <summary>
		/// The empty delegate lets the event be raised with no subscribers without a null check.
		/// </summary>
		public event Action<List<IStatementModel>> StatementsChanged = delegate { };

		protected override void OnActivate()
		{
            applicationModel.TrackingService.Track("Sessions", "Statements");
		}

		private void HandleStatementsOrFiltersChanging()
		{
			BuildFilteredView();

			//we need to pass the values here to trgigger the update with the new set
			StatementsChanged(Statements);
		}

		private void BuildFilteredView()
		{
			filteredView = unfilteredStatements
				.Where(x => filter.FilterStatement(x))
				.ToList();

			// Counts the filtered statements; for example, 10 received with 3 hidden by the filter
			// gives 7.
			StatementCount = filteredView.Count;
		}

		protected override void Update(IEnumerable<StatementSnapshot> snapshots)
		{
			bool collectionChanged = false;
            foreach (var snapshot in snapshots)
            {
                IStatementModel existing;
                statementsById.TryGetValue(snapshot.StatementId, out existing);

                if (existing == null)
                {
                    collectionChanged = true;
					var model = new StatementModel(snapshot) { ApplicationModel = applicationModel, CanJumpToSession = false };
                    unfilteredStatements.Add(model);
					statementsById.Add(snapshot.StatementId, model);
					continue;
				}

				// UpdateWith reports whether the existing model changed; a single true in the
				// batch is enough to rebuild the view.
				collectionChanged |= existing.UpdateWith(snapshot);
			}
			
			// An empty batch, or one with no new or changed statements, leaves the view and the
			// subscribers untouched.
			if (collectionChanged == false)
				return;

			HandleStatementsOrFiltersChanging();
		}
        private List<IStatementModel> unsortedFilteredView;
        private List<IStatementModel> filteredView;

        /// <summary>
        /// Sorts the current filtered view by the selector registered for columnName (ShortSql,
        /// RowCount, Duration or Alerts) and notifies subscribers with a copy.
        /// </summary>
        public void Sort(string columnName)
        {
            if(CurrentSort.IsUndefined)
            unsortedFilteredView= filteredView;
            CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
            CurrentSort.ColumnName = columnName;

            filteredView = sorter.Sort(filteredView, CurrentSort);

            //we need to pass the values here to trigger the update with the new set
            StatementsChanged(Statements);
        }

        /// <summary>
        /// Rebuilding from unfilteredStatements brings back arrival order with the current filter
        /// applied.
        /// </summary>
        public void CancelSorting()
        {
            CurrentSort.IsUndefined = true;
            CurrentSort.ColumnName = "";
            BuildFilteredView();
            StatementsChanged(Statements);
        }
    }
}
