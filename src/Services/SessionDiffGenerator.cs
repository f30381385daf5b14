using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.Client.Model;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public class SessionDiffGenerator
	{
		private readonly ISessionPresenterItem first, second;

		public SessionDiffGenerator(ISessionPresenterItem first, ISessionPresenterItem second)
		{
			this.first = first;
			this.second = second;
		}

		public ISessionDiff Generate()
		{
			var sessionDiff = new SessionDiff
			{
				FirstSessionName = first.Name,
				SecondSessionName = second.Name
			};

			foreach (var statement in first.StatementsModel.Statements)
			{
				if (statement.IsTransaction)
					continue;

				var found = false;
				foreach (var secondStatement in second.StatementsModel.Statements)
				{
					if (sessionDiff.Contains(secondStatement))
						continue;
					if (statement.MatchWith(secondStatement) == false)
						continue;

					sessionDiff.Add(secondStatement, second, DiffStatus.Matched);

					found = true;
					break;
				}

				if (found == false)
				{
					sessionDiff.Add(statement, first, DiffStatus.Removed);
				}
			}

			foreach (var statement in second.StatementsModel.Statements)
			{
				if (statement.IsTransaction)
					continue;
				if (sessionDiff.Contains(statement))
					continue;

				sessionDiff.Add(statement, second, DiffStatus.Added);
			}

			sessionDiff.SelectedStatement = sessionDiff.Statements.FirstOrDefault();

			return sessionDiff;
		}

		public class SessionDiff : ISessionDiff, IExposeSelectableStatements
		{
			private List<IStatementModel> allStatements = new List<IStatementModel>();

			private readonly Dictionary<IStatementModel, DiffStatus> diffStatuses = new Dictionary<IStatementModel, DiffStatus>();
			private readonly Dictionary<IStatementModel, ISessionPresenterItem> statementSessions = new Dictionary<IStatementModel, ISessionPresenterItem>();
			private IStatementModel selectedStatement;

			public void Add(IStatementModel statement, ISessionPresenterItem session, DiffStatus status)
			{
				allStatements.Add(statement);
				diffStatuses.Add(statement, status);
				statementSessions.Add(statement, session);
			}


			public bool Contains(IStatementModel statement)
			{
				return diffStatuses.ContainsKey(statement);
			}


			public List<IStatementModel> Statements
			{
				get { return allStatements; }
				set { allStatements = value; }
			}


			public string FirstSessionName { get; set; }
			public string SecondSessionName { get; set; }

			public IStatementModel SelectedStatement
			{
				get { return selectedStatement; }
				set
				{
					if (selectedStatement == value)
						return;

					foreach (var statement in Statements)
						statement.IsSelected = false;

					selectedStatement = value;

					if (selectedStatement != null)
						selectedStatement.IsSelected = true;
				}
			}

			public DiffStatus GetStatementStatus(IStatementModel statementModel)
			{
				DiffStatus result;
				if (diffStatuses.TryGetValue(statementModel, out result) == false)
					return DiffStatus.Matched;
				return result;
			}
		}
	}
}
