/*
 * Polled usage panel for one session. Each snapshot sets the duration and the loaded-entity count,
 * then merges the alert totals into a bindable list that a sortable view shows. Alerts are kept in
 * a dictionary keyed by alert, so each one enters the list only once. Later snapshots update the
 * existing entry's count in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionUsageModel : PollingScreen<SessionUsageSnapshot>
	{
		private readonly SessionModel session;
		private readonly ITrackingService trackingService;
		private Dictionary<AlertInformation, AggregatedAlertInformation> aggregatedAlerts;
		private TimeSpan duration;
		private int entitiesLoaded;

		public SessionUsageModel(BackendBridge backendBridge, SessionModel session, ITrackingService trackingService)
			: base(backendBridge.Notifications.GetSessionUsageSnapshot, session.Id)
		{
			this.session = session;
			this.trackingService = trackingService;
			DisplayName = Profile.Current.Translate("[[session]] Usage", true).ToUpper();
			aggregatedAlerts = new Dictionary<AlertInformation, AggregatedAlertInformation>();
			AggregatedAlerts = new BindableCollection<AggregatedAlertInformation>();
			AggregatedAlertsCollection = new CollectionViewSource { Source = AggregatedAlerts };
		}

		public string OpenedAtText
		{
			get
			{
				// Uses the invariant culture. hh is a 12-hour clock paired with tt, and FFFFFFF
				// drops trailing zeros of the fraction.
				return string.Format(CultureInfo.InvariantCulture,
					Profile.Current.Translate("This [[session]] was opened at {0:hh:mm:ss.FFFFFFF tt} on {0:dddd, MMMM dd, yyyy}.", true),
					Timestamp);
			}
		}

		public TimeSpan Duration
		{
			get { return duration; }
			set
			{
				duration = value;
				NotifyOfPropertyChange(() => Duration);
			}
		}

		public int EntitiesLoaded
		{
			get { return entitiesLoaded; }
			set
			{
				entitiesLoaded = value;
				NotifyOfPropertyChange(() => EntitiesLoaded);
			}
		}

		public CollectionViewSource AggregatedAlertsCollection {get;}
		public BindableCollection<AggregatedAlertInformation> AggregatedAlerts { get; }
		public int TotalNumberOfAlerts
		{
            // Sums the per-alert counts, so an alert seen five times adds 5.
            get{return AggregatedAlerts.Sum(x=>x.Count);}
		}

		public string Url { get { return session.Url; } }
        public DateTime Timestamp { get { return session.Timestamp; } }

		public override void Update(SessionUsageSnapshot snapshot)
		{
			if (snapshot == null)
				return;

			Duration = snapshot.Duration;
			EntitiesLoaded = snapshot.EntitiesLoaded;
			
			// The merge is a lazy iterator, so the dictionary is updated only while AddRange
			// enumerates it. Only alerts new to this panel are appended.
			AggregatedAlerts.AddRange(MergeAggregatedAlerts(snapshot));
			NotifyOfPropertyChange(() => AggregatedAlerts);
			NotifyOfPropertyChange(() => TotalNumberOfAlerts);
			if (NotifyOnUpdate != null)
				NotifyOnUpdate();
		}

		private IEnumerable<AggregatedAlertInformation> MergeAggregatedAlerts(SessionUsageSnapshot snapshot)
		{
			foreach (var aggregatedAlert in snapshot.AggregatedAlerts)
			{
                AggregatedAlertInformation alert;
				if (aggregatedAlerts.TryGetValue(aggregatedAlert.Key, out alert))
				{
					// The count is replaced, not added to, so each snapshot's value stands as the
					// current total. An alert reported with 2 and later with 5 shows 5 in a single
					// row.
					alert.Count = aggregatedAlert.Value;
				}
				else
				{
					var info = new AggregatedAlertInformation(aggregatedAlert.Key, aggregatedAlert.Value);
					aggregatedAlerts[aggregatedAlert.Key] = info;
					yield return info;
				}
			}
		}

		protected override void OnActivate()
		{
			// Tracking is recorded before the base activation runs.
			trackingService.Track("Sessions", "Usage");
			base.OnActivate();
		}

		public void CancelSorting(MouseButtonEventArgs e)
		{
			// With no sort descriptions the view falls back to list order. Marking the event
			// handled stops it from reaching further handlers.
			AggregatedAlertsCollection.View.SortDescriptions.Clear();
			e.Handled = true;
		}
	}
}
