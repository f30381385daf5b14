/*
 * Builds the session list shown to the user: a recent-statements item always first, followed by
 * the sessions that pass the current filters. The list is rebuilt whenever the filters change and
 * otherwise kept in step incrementally through the sessions collection's change events and each
 * open session's Closed event. Selecting an item deactivates all items and activates the chosen
 * one. Exports to JSON or XML first make each session's usage view and statements run their
 * TimerTicked handler, then serialize every session in the underlying collection, not only the
 * filtered ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using HibernatingRhinos.Profiler.BackEnd.Extensions;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Reports;
using HibernatingRhinos.Profiler.Client.Model.Sessions;
using HibernatingRhinos.Profiler.Client.Model.Statements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Model
{
    public class SessionPresenter : Presenter, ISupportFiltering
    {
        /// <summary>
        /// A pseudo-item kept at the head of Items, used as the fallback selection and never
        /// removable.
        /// </summary>
        private readonly RecentStatementsModel recentStatements;
        private readonly FilterServiceModel filterService;

        private ISessionPresenterItem selectedSession;

        private int selectedTabIndex;
        private readonly ObservableCollection<SessionModel> sessions;

		public SessionPresenter(ObservableCollection<SessionModel> sessions,
            RecentStatementsModel recentStatements,
            FilterServiceModel filterService)
		{
            this.recentStatements = recentStatements;
            this.filterService = filterService;

            this.sessions = sessions;

            // Items must exist before SelectedSession is set, since the setter walks Items to
            // deactivate them.
            RebuildItemsCollection();
            filterService.Filters.CollectionChanged += (sender, args) => RebuildItemsCollection();
            SelectedSession = this.recentStatements;

            sessions.CollectionChanged += SessionsCollectionChanged;
        }

        private void RebuildItemsCollection()
        {
            // An open session must pass the open filter; a closed one must also pass the closed
            // filter to stay listed.
            Items = new ObservableCollection<ISessionPresenterItem>(
                sessions.
                    Where(x => filterService.FilterOpenSession(x)).
                    Where(x => !x.WasClosed || filterService.FilterClosedSession(x)));
            // This loop runs before recentStatements is inserted, so every item it casts came from
            // sessions.
            foreach (SessionModel sessionModel in Items)
            {
                // Unsubscribing first keeps repeated rebuilds from stacking handlers; only
                // sessions still open get one.
                sessionModel.Closed -= SessionClosed;
                if (sessionModel.WasClosed == false)
                    sessionModel.Closed += SessionClosed;
            }
            Items.Insert(0, recentStatements);
        }

        /// <summary>
        /// A session that closes stays listed only if the closed-session filter accepts it.
        /// </summary>
        private void SessionClosed(SessionModel session)
        {
            if (filterService.FilterClosedSession(session))
                return;
            Items.Remove(session);
        }

        public override string Name
        {
            get { return "[[sessions]]"; }
        }

        public ObservableCollection<ISessionPresenterItem> Items
        {
            get; private set;
        }

        public ISessionPresenterItem SelectedSession
        {
            get { return selectedSession; }
            set
            {
			    if(value == null)
                    return;
                // Every item is deactivated, including the one being selected, before the new one
                // is activated; a null value is ignored and leaves the selection unchanged.
                Items.ForEach(x => x.Deactivate());
                selectedSession = value;
                selectedSession.Activate();
            }
        }

        private void SessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled here; new sessions are checked against the open
            // filter alone and subscribed so a later close can drop them.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (SessionModel sessionModel in e.NewItems.OfType<SessionModel>())
                {
                    if(filterService.FilterOpenSession(sessionModel))
                    {
                        Items.Add(sessionModel);
                        sessionModel.Closed += SessionClosed;
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (SessionModel sessionModel in e.OldItems.OfType<SessionModel>())
                    Items.Remove(sessionModel);
            }
        }

        public void RemoveSelection()
        {
            if (CanRemoveSelection() == false)
                return;
            // RemoveFrom returns the item to select next, or null, in which case selection falls
            // back to recentStatements.
            SelectedSession = SelectedSession.RemoveFrom(Items) ?? recentStatements;
        }

        public bool CanRemoveSelection()
        {
            // Recent statements cannot be removed, and neither can a missing selection.
            return SelectedSession != null && ReferenceEquals(SelectedSession, recentStatements) == false;
        }


        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
            }
        }

        public void SelectActions(IStatementModel statementModel)
        {
            // Switches to tab index 1, then selects the statement within the current session's
            // statements model.
            SelectedTabIndex = 1;
            SelectedSession.StatementsModel.SelectedStatement = statementModel;
        }

        public override void Clear()
        {
            // Only the displayed list is emptied; the sessions collection is untouched, so a later
            // filter change rebuilds from those same sessions.
            Items.Clear();
            recentStatements.Clear();
            Items.Add(recentStatements);
            SelectedSession = recentStatements;
        }

        public bool FilteringSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Nothing to register: FilteringSupported is constant, so this callback would never be
        /// needed.
        /// </summary>
        public void CallWhenFilteringSupportedChanged(System.Action action)
        {

        }

        public string ExportToJsonString()
        {
            // Each session must have at least one SessionUsage view, or First() throws before any
            // JSON is built.
            foreach (var session in sessions)
            {
                session.Views.OfType<SessionUsage>().First().TimerTicked(this, System.EventArgs.Empty);
                session.SessionStatements.TimerTicked(this, System.EventArgs.Empty);
            }

            var jsonSessions =
                new JArray(
                    sessions.Select(x => new JObject(
                        new JProperty("session", Profile.Current.Translate(x.Name)),
                        new JProperty("statementCount", x.StatementCount),
                        new JProperty("queries", new JArray(
                            x.StatementsModel.Statements.Select(y => new JObject(
                                new JProperty("isCached", y.IsCached),
                                new JProperty("isDdl", y.IsDDL),
                                new JProperty("averageDuration", y.Duration.Value),
                                new JProperty("formattedSql", y.Text),
                                new JProperty("shortSql", y.ShortText),
                                new JProperty("count", FormatAsCommaSeparatedList(y.CountOfRows))
                                
                            )))
                            )
                    ))
                );

            var writer = new StringWriter();
            jsonSessions.WriteJson(writer);
            return writer.GetStringBuilder().ToString();
        }

        /// <summary>
        /// An empty sequence yields an empty string.
        /// </summary>
        private static string FormatAsCommaSeparatedList(IEnumerable<int> nums)
        {
            return string.Join(", ", nums.Select(i => i.ToString()).ToArray());
        }

        public System.Xml.Linq.XElement Export()
        {
            // Same ticking step as the JSON export, with the same requirement of a SessionUsage
            // view per session.
            foreach (var session in sessions)
            {
                session.Views.OfType<SessionUsage>().First().TimerTicked(this, System.EventArgs.Empty);
                session.SessionStatements.TimerTicked(this, System.EventArgs.Empty);
            }
            // Session names are translated, and each statement serializes itself through ToXml.
            return new System.Xml.Linq.XElement(Report.Namespace + "sessions",
                                                sessions.Select(x =>
                                                                new System.Xml.Linq.XElement(
                                                                    Report.Namespace + "session",
                                                                    new System.Xml.Linq.XAttribute("name", Profile.Current.Translate(x.Name)),
                                                                    new System.Xml.Linq.XAttribute("statementCount", x.StatementCount),
                                                                    new System.Xml.Linq.XElement(Report.Namespace + "queries",
                                                                                                 x.StatementsModel.Statements.
                                                                                                     Select(
                                                                                                         y =>
                                                                                                         y.ToXml())))));
        }
    }
}
