/*
 * Wraps one recorded session for display. It builds the child screens (statements, or requests for
 * Cosmos sessions; entities when the profile supports them; usage) and keeps names, star,
 * statistics and alert flags in step with the backend Session. Update replaces the held Session,
 * raises the etag, reapplies any stored star color and refreshes statistics. For a closed session,
 * Update also tells every child screen to stop or keep polling, depending on whether all
 * statements have arrived. The star keeps both a current color and the last chosen color, so
 * turning it off and on again restores the earlier choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding.Cosmos;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Entities;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Controls;
using System.Diagnostics.CodeAnalysis;
using IEventAggregator=Caliburn.Micro.IEventAggregator;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionModel : SessionItemBase, IFilterableSessionSnapshot
	{
		private readonly FilterServiceModel filter;
		private readonly SessionStatisticsModel statistics;
		private readonly SessionStatementsModel sessionStatements;
		/// <summary>
		/// Starts at 1, and the constructor's Update call raises it to 2. Every Update adds one, so
		/// a changed value marks a newer session snapshot.
		/// </summary>
		private int statementsEtag = 1;
		private EventHandler filterOnFiltersChanged;
		private bool isStarred;
		private bool isSelected;
		private string starColor;
		/// <summary>
		/// Color restored when the star is turned back on. It starts as the first palette entry and
		/// is replaced only by SetStarColor.
		/// </summary>
		private string lastStarColor;

		public Session Session { get; private set; }

		public SessionModel(
			BackendBridge backendBridge,
			FilterServiceModel filter,
			Session session,
		    ITrackingService trackingService,
            IEventAggregator eventAggregator)
            :base(eventAggregator)
		{
			statistics = new SessionStatisticsModel();

			this.filter = filter;
			Session = session;
			DisplayName = session.Name;

			Uri url;
			if (Uri.TryCreate(session.Url, UriKind.Absolute, out url))
			{
				ShortUrl = url.AbsolutePath;
                if (string.IsNullOrEmpty(url.Query) == false)
                {
					ShortUrl += url.Query;
                }
			}
			else
			{
				ShortUrl = session.Url;
			}
			statistics = new SessionStatisticsModel();

			filterOnFiltersChanged = (s, e) => NotifyOfPropertyChange(()=>FilteringSupported);
			this.filter.FiltersChanged += filterOnFiltersChanged;

			// Either branch stores the model in a SessionStatementsModel field, and it is always
			// the first child screen, so OnViewLoaded activates it.
			var cosmosSession = session as CosmosSession;
		    if (cosmosSession != null)
		    {
		        sessionStatements = new SessionRequestsModel(cosmosSession, this.filter, trackingService, null, false, this, backendBridge);
		    }
		    else
		    {
		        sessionStatements = new SessionStatementsModel(this.filter, trackingService, null, false, this, backendBridge);
		    }
		    Items.Add(sessionStatements);

			if (Profile.Current.Supports(SupportedFeatures.Entities))
				Items.Add(new SessionEntitiesModel(this, trackingService));
			Items.Add(new SessionUsageModel(backendBridge, this, trackingService));
			// Set before Update runs, so a star color stored on the session can still override the
			// default through SetStarColor.
			lastStarColor = StarToggleButton.StarColors[0];
			StarColor = StarToggleButton.DefaultStarColor;
			Update(session);
		}

		public override bool IsStarred
		{
			get { return isStarred; }
			set
			{
				// Turning the star off shows the default color but keeps lastStarColor, so the
				// next time it is turned on the earlier choice returns.
				StarColor = value ? lastStarColor : StarToggleButton.DefaultStarColor;
				isStarred = value;
				NotifyOfPropertyChange(()=>IsStarred);
			}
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

		public override bool CanStar
		{
			get { return true; }
		}

		public List<string> StarColors
		{
			get { return StarToggleButton.StarColors; }
		}

		public string StarColor
		{
			get { return starColor; }
			set
			{
				starColor = value;
				NotifyOfPropertyChange(()=>StarColor);
			}
		}

		public override void SetStarColor(string color)
		{
			// The order matters. IsStarred first paints the old lastStarColor, and the next line
			// then overwrites both fields with the new color. In the reverse order the old color
			// would stay on screen.
			IsStarred = true;
			StarColor = lastStarColor = color;
		}

		public override SessionStatementsModel SessionStatements
		{
			get { return sessionStatements; }
		}
		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
            if (ActiveItem == null) // don't want to "reset" once we already did this
			    ChangeActiveItem(sessionStatements,true);
		}

		public override int StatementsEtag
		{
			get { return statementsEtag; }
		}

		public SessionStatisticsModel Statistics
		{
			get { return statistics; }
		}

		public string ShortUrl { get; set; }

		public string Url
		{
			get
			{
				return Session.Url;
			}
		}

		public int StatementCount
		{
            // Enumerates the statements view on every read rather than caching a count.
            get { return SessionStatements.StatementsCollection.View.Cast<object>().Count(); }
		}

		public bool HasMajor { get; private set; }

		public bool HasSuggestions { get; private set; }

		public bool HasWarnings { get; private set; }

		public TimeSpan Duration
		{
            // A session with no recorded duration reads as TimeSpan.Zero.
            get { return Session.Duration.GetValueOrDefault(); }
		}

		public override Guid Id
		{
            get { return Session.InternalId; }
		}

		public IDictionary<StatementAlert, int> AggregatedAlerts
		{
            // Rebuilt on every read by counting each alert across all statements. For example,
            // statements with alerts [A, B] and [A] give {A: 2, B: 1}.
            get
            {
                var counts = new Dictionary<StatementAlert, int>();
                foreach (var alert in SessionStatements.Statements.SelectMany(x => x.Alerts))
                {
                    int count;
                    if (counts.TryGetValue(alert, out count) == false)
                    {
                        count = 0;
                    }

                    counts[alert] = count + 1;
                }

                return counts;
            }
		}

		public DateTime Timestamp
		{
            get { return Session.Id.Timestamp; }
		}

		public double? RequestCharge
		{
			get
			{
				// Only sessions that carry a request charge give a value; all others give null.
				return (Session as IHasRequestCharge)?.RequestCharge;
			}
		}

		public string ShortDescription
		{
			get
			{
				var stringBuilder = new StringBuilder(DisplayName);
				// The bracketed short URL is added only when the full Url is non-empty, e.g.
				// "Session #1 [/app/page]".
				if (string.IsNullOrEmpty(Url) == false)
				{
					stringBuilder.Append(" [" + ShortUrl + "]");
				}

				return stringBuilder.ToString();
			}
		}


		public override IEnumerable<StatementSnapshot> GetStatements()
		{
			return Session.GetStatementsSnapshots();
		}

		public override ISessionItem RemoveFrom(IList<ISessionItem> items)
		{
			// Returns the neighbour to select next: the previous item if there is one, else the
			// item that moved into the removed slot, else null. Removing b from [a, b, c] gives a,
			// removing a gives b, and removing a lone item gives null.
			var idx = items.IndexOf(this);

			items.Remove(this);

			if (idx - 1 >= 0)
				return items[idx - 1];
			if (idx < items.Count)
				return items[idx];
			return null;
		}
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public void Update(Session updatedSession)
		{
			// Raised first, so everything notified later already sees the new etag.
			statementsEtag++;

			DisplayName = updatedSession.Name;
			Session = updatedSession;
			// An empty stored color leaves the current star untouched, so a star set locally is
			// not cleared by an update.
			if (string.IsNullOrEmpty(Session.StarColor) == false)
			{
				SetStarColor(Session.StarColor);
			}

			// UpdateFrom also writes the statistics name over DisplayName and sets the warning,
			// suggestion and major flags on this model.
			Statistics.UpdateFrom(updatedSession.CreateSessionStatistics(), this);


			// Polling is changed only for closed sessions; open sessions keep polling as before.
			if (WasClosed)
			{
				//all statements were loaded, we can't get better results now.
				if (Session.StatementsCount == Session.Statements.Count)
				{
					foreach (var screen in Items)
					{
						screen.DonePolling();
					}
				}
				else
				{
					foreach (var screen in Items)
					{
						screen.ContinuePolling();
					}
				}
			}
			// An empty property name tells bindings that every property changed.
			NotifyOfPropertyChange("");
		}

		public bool WasClosed
		{
            get { return Session.IsOpen == false; }
		}

        public string ScopeName
        {
            get { return Session.Id.ScopeName; }
        }

		public void SetWarnings(bool warnings)
		{
			HasWarnings = warnings;
			NotifyOfPropertyChange(() => HasWarnings);
		}

		public void SetSuggestions(bool suggestions)
		{
			HasSuggestions = suggestions;
			NotifyOfPropertyChange(() => HasSuggestions);
		}

		public void SetMajor(bool major)
		{
			HasMajor = major;
			NotifyOfPropertyChange(() => HasMajor);
		}

        public void CopySessionName()
        {
            // The name goes through profile translation before it is copied, so the clipboard gets
            // the same text the UI shows.
            SafeClipboard.SetText(Profile.Current.Translate(DisplayName, true));
        }

        public void CopySessionUrl()
        {
            SafeClipboard.SetText(Url);
        }

		/// <summary>
		/// Changes only the shown name. The next Update replaces it again with the session and
		/// statistics name.
		/// </summary>
		public void RenameByUser(string sessionName)
		{
			DisplayName = sessionName;
			NotifyOfPropertyChange(()=>ShortDescription);
		}
	}

}
