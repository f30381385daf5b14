/*
 * Presents one profiled session in the client: its URL, name, duration, statistics, star colour
 * and a set of polling views, all kept current through Update. The constructor builds the views
 * with the statements view first. It then calls Update with the initial session, so counts and
 * statistics are filled before the session is first shown. Activate and Deactivate switch the
 * current view on and off together with the selection, and CurrentView changes only while the
 * session is selected. When an update reports the session as closed, every view stops polling and
 * the Closed event fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Model.Filtering;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	[Serializable]
	public class SessionModel : SelectionBase, ISessionPresenterItem, IFilterableSessionSnapshot
	{
		private readonly IBackendBridge backend;
		private readonly FilterServiceModel filter;
		readonly Statistics.SessionStatisticsModel statisticsModel = new Statistics.SessionStatisticsModel();
		readonly SessionStatements sessionStatements;
		PollingBase currentView;
		public Session Session { get; private set; }

		private IList<StarColor> starBrushes = new List<StarColor>();
		readonly StarColor defaultBrush;
		StarColor starBrush;
		StarColor lastBrush;
		public event Action<SessionModel> Closed = delegate { };

		public SessionModel(IBackendBridge backend, FilterServiceModel filter, Session session, ApplicationModel applicationModel)
		{
			this.backend = backend;
			this.filter = filter;
		    Session = session;

			Uri uriResult;
			ShortUrl = Uri.TryCreate(session.Url, UriKind.Absolute, out uriResult) ? uriResult.PathAndQuery : session.Url;
			
			Url = session.Url;

			// An empty URL becomes null in both fields, which is what ShortDescription tests to
			// leave out the bracketed URL.
			if (string.IsNullOrEmpty(Url))
			{
				Url = null;
				ShortUrl = null;
			}

			sessionStatements = new SessionStatements(session, filter, applicationModel, s => s.GetStatementsSnapshots())
			{
				DisplayName = "Statements"
			};

            // Order matters because Activate falls back to Views[0], making the statements view
            // the default. The entities view is added only when the current profile supports
            // entities, and the usage view always comes last.
            var views = new List<PollingBase>
			                          {
											  sessionStatements,
			                          };

			if (Profile.Current.Supports(SupportedFeatures.Entities))
			{
                views.Add(new SessionEntities(session, applicationModel.TrackingService)
				          	{
                              DisplayName = "Entities"
				          	});
			}

            views.Add(new SessionUsage(this, applicationModel.TrackingService, backend.Notifications.GetSessionUsageSnapshot)
					  {
                          DisplayName = Profile.Current.Translate("[[session]] Usage"),
					  });

		    Views = views;

			// This assignment is ignored unless the session is already selected; in that case
			// Activate chooses the view later.
			CurrentView = sessionStatements;

			CanBeStarred = true;
			defaultBrush = StarColor.Default;

			// The star colours offered to the user; the first one is what ToggleStarring uses
			// until SetColorOfStar picks another.
			StarBrushes = new List<StarColor>()
			{
				StarColor.Yellow,
				StarColor.Orange,
				StarColor.Red,
				StarColor.Green,
				StarColor.Blue,
                                StarColor.Gray
			};
			// Starts unstarred, since the StarBrush setter derives Starred from whether the brush
			// differs from the default.
			StarBrush = defaultBrush;
			lastBrush = StarBrushes[0];

			// Must run after Views is assigned, because Update walks the views when the session is
			// already closed.
			Update(session);
		}

		public bool HasActiveFilter
		{
			get { return filter.Filters.Count > 0; }
		}

		public SessionStatements SessionStatements
		{
			get { return sessionStatements; }
		}

		public Statistics.SessionStatisticsModel Statistics
		{
			get { return statisticsModel; }
		}

		public string ShortUrl { get; set; }

		public String Url { get; set; }

		int? statementCount;
		/// <summary>
		/// Update always sets the backing value from the session statistics; without one, the
		/// getter counts the non-transaction statements currently listed.
		/// </summary>
		public int StatementCount
		{
			get
			{
				if (!statementCount.HasValue)
					return StatementsModel.Statements.Count(x => !x.IsTransaction);

				return statementCount.Value;
			}
			private set { statementCount = value; }
		}
		public bool HasSuggestions { get; private set; }
		public bool HasWarnings { get; private set; }
		public TimeSpan Duration { get; set; }
		public bool Starred { get; set; }
		public bool CanBeStarred { get; set; }
		public StarColor StarBrush
		{
			get
			{
				return starBrush;
			}
			set
			{
				starBrush = value;
				// Starred is recomputed on every assignment, so any non-default colour marks the
				// session as starred.
				Starred = starBrush != defaultBrush;
			}
		}

		public IList<StarColor> StarBrushes
		{
			get { return starBrushes; }
			set { starBrushes = value; }
		}

		public Guid Id
		{
			get { return Session.InternalId; }
		}

		/// <summary>
		/// Tallies how often each alert occurs across all statements of the session, keyed by
		/// StatementAlert's own equality; e.g. two statements carrying equal alerts yield one entry
		/// with count 2. A new dictionary is built on each read.
		/// </summary>
		public IDictionary<StatementAlert, int> AggregatedAlerts
		{
			get
			{
				var aggregatedAlerts = new Dictionary<StatementAlert, int>();
				int statementAlertCount;

				foreach (var statementAlert in sessionStatements.Statements.SelectMany(x => x.Alerts))
				{
					if (!aggregatedAlerts.TryGetValue(statementAlert, out statementAlertCount))
					{
						statementAlertCount = 0;
					}

					aggregatedAlerts[statementAlert] = statementAlertCount + 1;
				}

				return aggregatedAlerts;
			}
		}

		public DateTime Timestamp
		{
			get { return Session.Id.Timestamp; }
		}

		public IList<PollingBase> Views { get; set; }
		public PollingBase CurrentView
		{
			get { return currentView; }
			set
			{
				// Ignored while the session is not selected. Otherwise the old view is deactivated
				// before the new one is activated, so at most one view is active at a time.
				if (!IsSelected)
					return;

				if (currentView != null)
				{
					currentView.Deactivate();
				}

				currentView = value;
				if (currentView != null)
					currentView.Activate();
			}
		}

		public IExposeSelectableStatements StatementsModel
		{
			get { return sessionStatements; }
		}

		string nameForUi;
		public string Name
		{
			// A name set through RenameByUser takes precedence over DisplayName, which Update
			// overwrites on each call.
			get { return nameForUi ?? DisplayName; }
		}

		public string ShortDescription
		{
		    get
		    {
                if (Url == null)
                    return Name;

                return Name + " [" + ShortUrl + "]";
		    }
		}

		public void RenameByUser(string newName)
		{
			nameForUi = newName;
		}

		/// <summary>
		/// Selects the session and activates the current view, falling back to the first view (the
		/// statements view) when none has been set.
		/// </summary>
		public void Activate()
		{
		    IsSelected = true;
			if (currentView == null)
			{
				currentView = Views[0];
			}
			currentView.Activate();
		}

		public void Deactivate()
		{
		    IsSelected = false;
            if (currentView != null)
                currentView.Deactivate();
		}

		/// <summary>
		/// Removes this session and returns the item to select next: the previous item if one
		/// exists, else the item that moved into its place, else null. For [A, B, C], removing B
		/// returns A and removing A returns B.
		/// </summary>
		public ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items)
		{
			var indexOfSelectedSession = items.IndexOf(this);

			items.Remove(this);

			if (indexOfSelectedSession - 1 >= 0)
				return items[indexOfSelectedSession - 1];

			if (indexOfSelectedSession < items.Count)
				return items[indexOfSelectedSession];

			return null;
		}

		/// <summary>
		/// Refreshes the name, the duration (zero when the session has none), the statement count
		/// and the statistics from the latest session data.
		/// </summary>
		public void Update(Session updatedSession)
		{
			DisplayName = updatedSession.Name;
			Duration = updatedSession.Duration ?? new TimeSpan(0);

			var sessionStatistics = updatedSession.CreateSessionStatistics();
			StatementCount = sessionStatistics.NumberOfStatements;
			Statistics.UpdateFrom(sessionStatistics, this);

			// Each call on a closed session stops polling in every view and raises Closed again.
			WasClosed = !updatedSession.IsOpen;
			if (WasClosed)
			{
				foreach (var view in Views)
				{
					view.DonePolling();
				}
				Closed(this);
			}
		}

		public bool WasClosed { get; private set; }

	    public void SetWarnings(bool warnings)
	    {
	        HasWarnings = warnings;
	    }

	    public void SetSuggestions(bool suggestions)
	    {
	        HasSuggestions = suggestions;
	    }

	    public void ToggleStarring()
		{
			// Flips the flag, then sets the brush: starring restores the last chosen colour and
			// unstarring returns to the default. The brush setter then recomputes Starred from
			// that colour.
			Starred = !Starred;
			StarBrush = Starred ? lastBrush : defaultBrush;
		}

		public void SetColorOfStar(StarColor brush)
		{
			StarBrush = brush;
			// Remembered so that a later ToggleStarring restores this colour.
			lastBrush = brush;
		}

		public void CopySessionName()
		{
			// The name goes through the profile's translation before it is copied.
			SafeClipboard.SetText(Profile.Current.Translate(Name));
		}

		public void CopySessionUrl()
		{
			SafeClipboard.SetText(Url);
		}
	}
}
