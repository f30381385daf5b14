/*
 * Walks the application model in a fixed order: first the model's own timer tick, then recent
 * statements, each session, statistics and six reports. Session and recent-statement visits
 * descend into each statement and then its alerts. Report, statistics and alert visits do nothing
 * unless a subclass overrides them.
 */
using System;
using HibernatingRhinos.Profiler.Client.Model.Reports;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Visitors
{
	public abstract class AbstractVisitor
	{
		public virtual void Visit(ApplicationModel model)
		{
			model.TimerTicked(model, EventArgs.Empty);

			Visit(model.RecentStatements);

			foreach (var session in model.Sessions)
			{
				Visit(session);
			}

			Visit(model.Statistics);

			Visit(model.UniqueQueries);
			Visit(model.OverallUsage);
			Visit(model.ExpensiveQueries);
			Visit(model.QueriesByIsolationLevel);
			Visit(model.QueriesByUrl);
			Visit(model.QueriesByMethod);
		}

		protected virtual void Visit(Report report)
		{
		}

		protected virtual void Visit(StatisticsModel statistics)
		{
		}

		protected virtual void Visit(SessionModel session)
		{
			// Overrides should call base to keep the descent into statements and their alerts.
			foreach (var statement in session.SessionStatements.Statements)
			{
				Visit(statement);
			}
		}

		protected virtual void Visit(RecentStatementsModel recentStatements)
		{
			foreach (var statement in recentStatements.Statements)
			{
				Visit(statement);
			}
		}

		protected virtual void Visit(IStatementModel statement)
		{
			foreach (var alert in statement.Alerts)
			{
				Visit(alert);
			}
		}

		protected virtual void Visit(StatementAlert alert)
		{
		}
	}
}
