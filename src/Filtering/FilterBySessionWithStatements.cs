/*
 * Always-valid filter that keeps sessions with at least one statement. It also applies that rule
 * to statements through their session's statement count.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterBySessionWithStatementsView))]
	public class FilterBySessionWithStatements : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		/// <summary>
		/// A session's statement count is known only once its statements are loaded.
		/// </summary>
		public override bool ShouldForceLoadStatementsBeforeSessionsIsFiltered
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "[[sessions]] with statements."; }
		}

		public override bool IsValidSession(IFilterableSessionSnapshot snapshot)
		{
			return snapshot.StatementCount > 0;
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
            // A session count of -1 lets the statement through instead of hiding it; otherwise
            // only counts above zero pass.
            if (snapshot.SessionStatementCount == -1)
                return true;

            return snapshot.SessionStatementCount > 0;
		}
	}
}
