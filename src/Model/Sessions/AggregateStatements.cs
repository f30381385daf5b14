/*
 * Merges statement snapshots polled from several sessions into one list of statement models,
 * matched by statement id, and presents them filtered and optionally sorted. Sort only records the
 * chosen column in CurrentSort. The ordering is applied each time Statements is read, and each
 * read returns a new list. The selection is held in selectedStatement and mirrored on each model's
 * IsSelected flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public class AggregateStatements : SessionPollingBase<IEnumerable<StatementSnapshot>>, IExposeSelectableStatements
	{
		private IStatementModel selectedStatement;
		private readonly ApplicationModel applicationModel;
		private readonly Sorter<IStatementModel> sorter;
		private readonly ColumnResolversRegistry<IStatementModel> columnResolvers;
		private readonly List<IStatementModel> unfilteredStatements = new List<IStatementModel>();

		public AggregateStatements(ApplicationModel applicationModel, BackEnd.ModelBuilding.Session[] sessions)
			: base(x => x.GetStatementsSnapshots(), sessions)
		{
			CurrentSort = new SortSpecification<IStatementModel>(applicationModel.TrackingService) { Direction = ListSortDirection.Descending };
			this.applicationModel = applicationModel;

			sorter = new Sorter<IStatementModel>();
			columnResolvers = new ColumnResolversRegistry<IStatementModel>();
			columnResolvers.Register("ShortSql", (x) => new KeyValuePair<string, object>("ShortSql", x.ShortText));
			columnResolvers.Register("RowCount", (x) => new KeyValuePair<string, object>("RowCount", x.CountOfRows));
			columnResolvers.Register("Duration", (x) => new KeyValuePair<string, object>("Duration", x.Duration));
			columnResolvers.Register("Alerts", (x) => new KeyValuePair<string, object>("Alerts", x.Alerts));

			DonePolling();
		}

		#region Implementation of IExposeSelectableStatements

		public List<IStatementModel> Statements
		{
			get
			{
				// Filtering and sorting are redone on every read, so the several reads inside
				// SelectedStatement each repeat that work.
				var filtered = unfilteredStatements.Where(x => applicationModel.FilterService.FilterStatement(x));
				if (CurrentSort.IsUndefined)
					return new List<IStatementModel>(filtered);
				return new List<IStatementModel>(sorter.Sort(filtered.ToList(), CurrentSort));
			}
		}

		public IStatementModel SelectedStatement
		{
			get
			{
				// Lazily selects the first visible statement. If nothing is visible, the selection
				// stays null.
				if (selectedStatement == null && Statements.Count > 0)
				{
					SelectedStatement = Statements[0];
				}
				return selectedStatement;
			}
			set
			{
				if (selectedStatement == value)
					return;
				// Only statements that currently pass the filter have their flag cleared here.
				foreach (var statement in Statements)
				{
					statement.IsSelected = false;
				}
				selectedStatement = value;
				if (selectedStatement != null)
				{
					selectedStatement.IsSelected = true;
				}
			}
		}

		public SortSpecification<IStatementModel> CurrentSort { get; set; }

		#endregion

		protected override void Update(IEnumerable<StatementSnapshot> snapshots)
		{
			foreach (var statementSnapshot in snapshots)
			{
				// Models are matched by Id. An unseen id becomes a new model created with
				// CanJumpToSession false.
				var statementModel = unfilteredStatements.Where(model => model.Id == statementSnapshot.StatementId).FirstOrDefault();
				if (statementModel == null)
				{
					unfilteredStatements.Add(new StatementModel(statementSnapshot) { ApplicationModel = applicationModel, CanJumpToSession = false});
				}
				else
				{
					statementModel.UpdateWith(statementSnapshot);
				}
			}
		}

		protected override void OnActivate()
		{
			applicationModel.TrackingService.Track("Sessions", "Aggregate Sessions");
		}

		public void Sort(string columnName)
		{
			// Nothing is reordered here; the next read of Statements applies the new column.
			CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
			CurrentSort.ColumnName = columnName;
		}
	}
}
