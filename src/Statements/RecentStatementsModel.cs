/*
 * Presents the most recent statements from all sessions as a pseudo-session that uses the regular
 * session view. The constructor has the factory create one child statements model owned by this
 * screen and activates it on initialize. Changes in that child raise notifications for the alert
 * flags and the count. Snapshot data comes from the application model's recent-snapshot
 * dictionary, which is resolved lazily through IoC. Clearing affects both the child model and that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.CaliburnInfrastructure;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Tracking;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    /// <summary>
    /// Shown with the same view as a regular session.
    /// </summary>
    [View(typeof(SessionView))]
    public class RecentStatementsModel : SessionItemBase
    {
        private readonly ITrackingService trackingService;
        private readonly SessionStatementsModel sessionStatements;
        private bool isSelected;
        /// <summary>
        /// Not injected; the ApplicationModel property resolves it through IoC on first use and
        /// caches it here.
        /// </summary>
        private ApplicationModel applicationModel;

        public DateTime? Duration { get; set; }
        public Uri Url { get; set; }

        public RecentStatementsModel(FilterServiceModel filter, ITrackingService trackingService, BackendBridge backendBridge, IEventAggregator eventAggregator) : base(eventAggregator)
        {
            // The word for statements comes from the current profile's translation, so the title
            // differs per profile.
            DisplayName = "Recent " + Profile.Current.Translate("[[statements]]", true);
            this.trackingService = trackingService;

            sessionStatements = ProfilerModelsFactory.CreateSessionStatementsModel(filter,
                trackingService,
                100, true, this, backendBridge);

            // Keeps the flags and the count in the header current whenever the child's statement
            // list changes.
            sessionStatements.StatementsChanged += RaiseChanges;
            Items.Add(sessionStatements);
        }

        public override SessionStatementsModel SessionStatements
        {
            get { return sessionStatements; }
        }

        public override int StatementsEtag
        {
            // Uses the application model's shared recent-statements counter rather than a
            // per-session one.
            get { return ApplicationModel.RecentStatementsEtag; }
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
            get { return false; }
            // This pseudo-session cannot be starred: setting throws NotSupportedException, and
            // CanStar reports false to match.
            set { throw new NotSupportedException(); }
        }

        public override bool CanStar
        {
            get { return false; }
        }

        public bool HasMajor
        {
            // This flag, the next two and the counts read the filtered list, so they follow the
            // active filter.
            get { return SessionStatements.FilteredStatements.Any(x => x.HasMajor); }
        }

        public bool HasSuggestions
        {
            get { return SessionStatements.FilteredStatements.Any(x => x.HasSuggestions); }
        }

        public bool HasWarnings
        {
            get { return SessionStatements.FilteredStatements.Any(x => x.HasWarnings); }
        }

        public int StatementCount
        {
            get { return SessionStatements.FilteredStatements.Count(); }
        }

        public int NumberOfStatements
        {
            // Leaves out transaction markers: five filtered items, one of them a transaction, give
            // 4.
            get { return SessionStatements.FilteredStatements.Count(x => x.IsTransaction == false); }
        }

        public IDictionary<StatementAlert, int> AggregatedAlerts
        {
            get
            {
                var summary = new Dictionary<StatementAlert, int>();
               
                // Reads the unfiltered Statements, unlike the flags above. For example, alerts A,
                // B and A across statements give A counted 2 and B counted 1.
                foreach (var alert in SessionStatements.Statements.SelectMany(x => x.Alerts))
                {
                    int count;
                    if (summary.TryGetValue(alert, out count) == false)
                        count = 0;
                    summary[alert] = count + 1;
                }
                return summary;
            }
        }

        public void Clear()
        {
            SessionStatements.Clear();
            ApplicationModel.RecentStatementSnapshots.Clear();
        }

        /// <summary>
        /// Keeps only the given sessions in the child model, in the session map and among the
        /// recent snapshots. ToList materialises each removal set first, so the dictionaries are
        /// not changed while they are being enumerated.
        /// </summary>
        public void ClearExcept(Guid[] sessionIds)
        {
            SessionStatements.ClearExcept(sessionIds);
            var sessionsToRemove = ApplicationModel.SessionsInternal.Keys.Except(sessionIds).ToList();
            foreach (Guid sessionId in sessionsToRemove)
            {
                ApplicationModel.SessionsInternal.Remove(sessionId);
            }
            // Snapshots are matched by their SessionId value, not by their dictionary key.
            var statementsToRemove = ApplicationModel.RecentStatementSnapshots.Where(snapshot => (sessionIds.Contains(snapshot.Value.SessionId))== false).ToList();
            foreach (var statement in statementsToRemove)
            {
                ApplicationModel.RecentStatementSnapshots.Remove(statement.Key);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Activates the single child added in the constructor; First throws if Items is empty.
            ActivateItem(Items.First());
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            trackingService.Track("Main", "Recent Statements", null, null);
        }

        private void RaiseChanges(BindableCollection<IStatementModel> statements)
        {
            NotifyOfPropertyChange(() => HasMajor);
            NotifyOfPropertyChange(() => HasSuggestions);
            NotifyOfPropertyChange(() => HasWarnings);
            NotifyOfPropertyChange(() => StatementCount);
        }


        public bool CanSetStarColor
        {
            get
            {
                return false;
            }
        }

        public List<StatementModel> Statements
        {
            get
            {
                // Builds new statement models on every read, from the snapshots in Position order.
                return GetStatements().Select(ProfilerModelsFactory.CreateStatementModel).ToList();
            }
        }

        public override IEnumerable<StatementSnapshot> GetStatements()
        {
            // Ordered by Position, so callers get the snapshots in their recorded order regardless
            // of dictionary order.
            return ApplicationModel.RecentStatementSnapshots.Values.OrderBy(snapshot => snapshot.Position);
        }

        private ApplicationModel ApplicationModel
        {
            get { return applicationModel ?? (applicationModel = IoC.Get<ApplicationModel>()); }
        }
    }
}
