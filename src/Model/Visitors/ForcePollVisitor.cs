/*
 * Forces an immediate poll across the model by invoking TimerTicked on each report, on the
 * statistics, and on every view of recent statements and sessions, reusing the base walk.
 */
using System;
using HibernatingRhinos.Profiler.Client.Model.Reports;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Visitors
{
	public class ForcePollVisitor : AbstractVisitor
	{
		protected override void Visit(RecentStatementsModel recentStatements)
		{
			// Calling base first means statements and alerts are still visited before the views
			// tick.
			base.Visit(recentStatements);

			foreach (var view in recentStatements.Views)
			{
				view.TimerTicked(this, EventArgs.Empty);
			}
		}


		protected override void Visit(SessionModel session)
		{
			base.Visit(session);

			foreach (var view in session.Views)
			{
				view.TimerTicked(this, EventArgs.Empty);
			}
		}


		protected override void Visit(StatisticsModel statistics)
		{
			statistics.TimerTicked(this, EventArgs.Empty);
		}


		protected override void Visit(Report report)
		{
			report.TimerTicked(this, EventArgs.Empty);
		}
	}
}
