using System;
using System.Collections.Generic;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	/// <summary>
	/// An entry of the session list: a session, the recent statements, or a selection of sessions.
	/// </summary>
	public interface ISessionItem : IScreen
	{
		Guid Id { get; }
		BackEnd.ModelBuilding.Session Session { get; }
		SessionStatementsModel SessionStatements { get; }
		IObservableCollection<PollingScreen> Items { get; }
		bool FilteringSupported { get; }
		bool HasSeparator { get; set; }
		int StatementsEtag { get; }
		bool IsSelected { get; set; }
		bool IsStarred { get; set; }
		bool CanStar { get; }
		ISessionItem RemoveFrom(IList<ISessionItem> items);
		void SetStarColor(string color);
		IEnumerable<StatementSnapshot> GetStatements();
		void ActivateItem(PollingScreen item);
	}

	/// <summary>
	/// A selection of sessions that can be compared, when it holds two.
	/// </summary>
	public interface IDiffableSelection
	{
		bool CanDiff { get; }
		ISessionItem First { get; }
		ISessionItem Second { get; }
	}

	public enum DiffStatus
	{
		Matched,
		Added,
		Removed,
	}

	/// <summary>
	/// One row of a side of the session diff: a statement, or the empty place of a statement that
	/// only the other side has.
	/// </summary>
	public class DiffStatement : PropertyChangedBase
	{
		private bool isSelected;

		public DiffStatement(IStatementModel statement, DiffStatus status, bool placeholder = false)
		{
			Statement = statement;
			Status = status;
			IsPlaceholder = placeholder;
		}

		public IStatementModel Statement { get; private set; }
		public DiffStatus Status { get; private set; }
		public bool IsPlaceholder { get; private set; }

		public bool CanSelect
		{
			get { return IsPlaceholder == false; }
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				NotifyOfPropertyChange(() => IsSelected);
			}
		}
	}
}
