/*
 * Presents several selected sessions as one presenter item, backed by a single AggregateStatements
 * view that is activated at construction. Activate and Deactivate do nothing, and CurrentView
 * ignores assignments, so the view never changes. Diffing is offered only when exactly two
 * sessions are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public class MultiSessionSelection : ISessionPresenterItem, IDiffableSelection
	{
		private readonly AggregateStatements view;
		private readonly SessionModel[] sessions;

		public MultiSessionSelection(IBackendBridge bridge, SessionModel[] sessions, ApplicationModel applicationModel)
		{
			this.sessions = sessions;
			view = new AggregateStatements(applicationModel, sessions.Select(x => x.Session).ToArray());
			view.Activate();
		}

		public string Name
		{
			get { return "Selection"; }
		}

		public IList<PollingBase> Views
		{
			get { return new List<PollingBase>(new AggregateStatements[] {view}); }
		}

		public PollingBase CurrentView
		{
			get { return view; }
			set { }
		}

		public IExposeSelectableStatements StatementsModel
		{
			get { return view; }
		}

		public void Activate()
		{
		}

		public void Deactivate()
		{
		}

		public DateTime Timestamp
		{
			// The first session's timestamp is used. With an empty array, First() throws
			// InvalidOperationException.
			get { return sessions.First().Timestamp; }
		}

		public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
		{
			// Each member session is removed from the given list, and null is returned.
			foreach (var model in sessions)
			{
				items.Remove(model);
			}
			return null;
		}

		#region Implementation of IDiffableSelection

		public bool CanDiff
		{
			get { return sessions.Length == 2; }
		}

		public ISessionPresenterItem First
		{
			// Sessions are indexed directly, so with fewer than two sessions Second throws
			// IndexOutOfRangeException. CanDiff guards this case.
			get { return sessions[0]; }
		}

		public ISessionPresenterItem Second
		{
			get { return sessions[1]; }
		}

		#endregion
	}
}
