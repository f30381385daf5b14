/*
 * Declares what the statement screens work with: the statement model they bind to, a screen that
 * is handed one such model or cleared, and a type that yields a SQL string through its single
 * method.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using HibernatingRhinos.Profiler.Appender.StackTraces;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	/// <summary>
	/// A statement as the statement screens show it: one captured statement, or the aggregate of a
	/// multiple selection.
	/// </summary>
	public interface IStatementModel : IFilterableStatementSnapshot
	{
		Guid Id { get; }
		Guid SessionId { get; }
		StatementSnapshot Snapshot { get; }
		/// <summary>
		/// Write-only: a model can be given child models, but this interface exposes no way to read
		/// them back.
		/// </summary>
		IEnumerable<IStatementModel> Children { set; }
		bool IsSelected { get; set; }
		bool IsAggregate { get; set; }
		bool CanJumpToSession { get; set; }
		bool IsStarred { get; set; }
		string StarColor { get; }
		string Text { get; set; }
		bool IsSqlModified { get; }
		string ShortText { get; }
		string Url { get; }
		DateTime Timestamp { get; }
		int[] CountOfRows { get; }
		Caliburn.Micro.BindableCollection<StatementTable> Tables { get; }
		IEnumerable<DisplayParameter> Parameters { get; }
		ObservableCollection<StatementAlert> Alerts { get; }
		StackTraceInfo StackTrace { get; }
		bool HasWarnings { get; }
		bool HasSuggestions { get; }
		bool HasMajor { get; }
		bool UpdateWith(StatementSnapshot statementSnapshot);
		bool MatchWith(IStatementModel statement);
		void UnrootStatement();
		void RootStatement(IStatementModel statement);
		void CopyToClipboard();
	}

	/// <summary>
	/// StatementDetailsModel implements this: UpdateStatement keeps the given model as its
	/// Statement, and Clear sets that Statement to null.
	/// </summary>
	public interface IStatementSummaryScreen : Caliburn.Micro.IScreen
	{
		void UpdateStatement(IStatementModel model);
		void Clear();
	}

	public interface IRawStatement
	{
		string GetRawSQLWithParams();
	}
}
