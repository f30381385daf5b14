/*
 * Provides the common base for session entries in the client, acting as a conductor with one
 * active PollingScreen among its child screens. Each change of the active child publishes
 * ActiveSessionItemChanged on the UI thread. Id, RemoveFrom, Session and SetStarColor have inert
 * defaults (empty Guid, null, null, no-op) that subclasses may override. Statement access, etag
 * and selection or star state must be supplied by each subclass.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Events;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public abstract class SessionItemBase : Conductor<PollingScreen>.Collection.OneActive, ISessionItem
	{
		private readonly IEventAggregator eventAggregator;
		private bool hasSeparator;

		protected SessionItemBase(IEventAggregator eventAggregator)
		{
			this.eventAggregator = eventAggregator;
		}

		public virtual Guid Id => Guid.Empty;

		/// <summary>
		/// The default returns null without touching the list.
		/// </summary>
		public virtual ISessionItem RemoveFrom(IList<ISessionItem> items)
		{
			return null;
		}

		public abstract SessionStatementsModel SessionStatements { get; }
		/// <summary>
		/// Filtering is available only while the active child is the statements screen.
		/// </summary>
		public bool FilteringSupported => ActiveItem is SessionStatementsModel;

		public virtual void SetStarColor(string color)
		{ }

		/// <summary>
		/// Overridden with an empty body, so the base conductor's view-loaded handling does not
		/// run.
		/// </summary>
		protected override void OnViewLoaded(object view)
		{ }

		protected override void ChangeActiveItem(PollingScreen newItem, bool closePrevious)
		{
			// The base change runs first so that subscribers handling the event see the new
			// ActiveItem.
			base.ChangeActiveItem(newItem, closePrevious);
			eventAggregator.PublishOnUIThread(new ActiveSessionItemChanged());
		}

		public bool HasSeparator
		{
			get { return hasSeparator; }
			set
			{
				hasSeparator = value;
				NotifyOfPropertyChange(() => HasSeparator);
			}
		}

		public virtual BackEnd.ModelBuilding.Session Session => null;

		/// <summary>
		/// The explicit implementation exposes the conductor's own child collection through
		/// ISessionItem.
		/// </summary>
		IObservableCollection<PollingScreen> ISessionItem.Items => Items;

		public abstract int StatementsEtag { get; }

		public abstract IEnumerable<StatementSnapshot> GetStatements();

		public abstract bool IsSelected { get; set; }
		public abstract bool IsStarred { get; set; }
		public abstract bool CanStar { get; }
	}
}
