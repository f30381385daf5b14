/*
 * The screen for several selected sessions: their statements together in one list, and, for two
 * sessions, the diff between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	[View(typeof(SessionView))]
	public class MultiSessionSelection : SessionItemBase, IDiffableSelection
	{
		/// <summary>
		/// The selected sessions in their given order; First and Second index into this array.
		/// </summary>
		private readonly SessionModel[] sessions;
		private readonly SessionStatementsModel sessionStatements;
		private bool isSelected;

		public MultiSessionSelection(FilterServiceModel filter, ITrackingService trackingService, SessionModel[] sessions, BackendBridge backendBridge, IEventAggregator eventAggregator)
			: base(eventAggregator)
		{
			this.sessions = sessions;
			DisplayName = "Selection";
			sessionStatements = ProfilerModelsFactory.CreateSessionStatementsModel(filter, trackingService, null, true, this, backendBridge);
			// The statements model is added to Items and activated so it becomes this screen's
			// active child.
			Items.Add(sessionStatements);
			ActivateItem(sessionStatements);
		}

		public override SessionStatementsModel SessionStatements
		{
			get { return sessionStatements; }
		}

		public override int StatementsEtag
		{
			// Adds up the sessions' etags. For example, etags 3 and 5 give 8, and when the second
			// becomes 6 the sum becomes 9, so the combined statement list is seen as changed.
			get { return sessions.Sum(x => x.StatementsEtag); }
		}

		public override IEnumerable<StatementSnapshot> GetStatements()
		{
			// The statements of each session are concatenated in session order; nothing is merged
			// or deduplicated.
			return sessions.SelectMany(x => x.GetStatements());
		}

		public override ISessionItem RemoveFrom(IList<ISessionItem> items)
		{
			// Removes each underlying session from the list and returns null instead of another
			// item.
			foreach (var session in sessions)
				items.Remove(session);
			return null;
		}

		public override bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				NotifyOfPropertyChange(() => IsSelected);
			}
		}

		public override bool IsStarred
		{
			// A selection cannot be starred: the getter is always false and the setter does
			// nothing.
			get { return false; }
			set { }
		}

		public override bool CanStar
		{
			get { return false; }
		}

		public bool CanDiff
		{
			// Diffing needs exactly two sessions; with fewer, First or Second would index past the
			// array.
			get { return sessions.Length == 2; }
		}

		public ISessionItem First
		{
			get { return sessions[0]; }
		}

		public ISessionItem Second
		{
			get { return sessions[1]; }
		}
	}
}
