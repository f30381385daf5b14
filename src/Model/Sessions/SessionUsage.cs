/*
 * Holds the polled usage figures for one session: duration, entities loaded, and how often each
 * alert fired. The base class is given the snapshot function and the session id, and it feeds
 * SessionUsageSnapshot values into Update. Alert counts are kept twice. unsortedAlerts holds the
 * order as received, and aggregatedAlerts holds the current view, which Sort reorders through the
 * "Count" and "Alerts" column resolvers and CancelSorting resets. AggregatedAlerts and
 * TotalNumberOfAlerts are computed from the current view each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Model.Sorting;
using HibernatingRhinos.Profiler.Client.Tracking;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using System;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
  public class SessionUsage : PollingBase<SessionUsageSnapshot>
  {
    #region Fields

    private readonly SessionModel session;
    private readonly ITrackingService trackingService;
    private IDictionary<AlertInformation, int> aggregatedAlerts;
    private TimeSpan duration;
    private int entitiesLoaded;
    private readonly Sorter<KeyValuePair<AlertInformation, int>> sorter;
    private readonly ColumnResolversRegistry<KeyValuePair<AlertInformation, int>> columnResolvers;
    private IDictionary<AlertInformation, int> unsortedAlerts;

    #endregion

    #region Constructors

    public SessionUsage(SessionModel session, ITrackingService trackingService, Func<Guid, SessionUsageSnapshot> getSnapshot)
      : base(getSnapshot, session.Id)
    {
      this.session = session;
      this.trackingService = trackingService;

      sorter = new Sorter<KeyValuePair<AlertInformation, int>>();
      columnResolvers = new ColumnResolversRegistry<KeyValuePair<AlertInformation, int>>();
      // Only these two column names are registered for Sort: "Count" sorts by the alert's
      // occurrence number and "Alerts" by the alert title.
      columnResolvers.Register("Count",
        x => new KeyValuePair<string, object>("Count", x.Value));
      columnResolvers.Register("Alerts",
        x => new KeyValuePair<string, object>("Alerts", x.Key.Title));

      // The sort starts with a descending direction and no column chosen.
      CurrentSort = new SortSpecification<KeyValuePair<AlertInformation, int>>(trackingService)
                    {
                      Direction = ListSortDirection.Descending
                    };
    }

    #endregion

    #region Properties

    public string OpenedAtText
    {
      get
      {
        // The template is translated before formatting, so a translation must keep both {0}
        // placeholders. The time shows up to seven fractional digits with trailing zeros dropped
        // and AM/PM, and the date uses full weekday and month names.
        return string.Format(Profile.Current.Translate("This [[session]] was opened at {0:hh:mm:ss.FFFFFFF tt} on {0:dddd, MMMM dd, yyyy}."), Timestamp);
      }
    }

    public TimeSpan Duration
    {
      get
      {
        return duration;
      }
      set
      {
        duration = value;
      }
    }

    public int EntitiesLoaded
    {
      get
      {
        return entitiesLoaded;
      }
      set
      {
        entitiesLoaded = value;
      }
    }

    public IEnumerable<AggregatedAlertInformation> AggregatedAlerts
    {
      get
      {
        // Each key/count pair is wrapped again on every enumeration, so callers see the current
        // sort order.
        return aggregatedAlerts
          .Select(pair => new AggregatedAlertInformation(pair));
      }
    }

    public int TotalNumberOfAlerts
    {
      get
      {
        // Adds up the Count of every wrapped alert; for example, counts 3 and 2 give 5.
        return AggregatedAlerts.Sum(x => x.Count);
      }
    }

    public string Url
    {
      get { return session.Url; }
    }

    public DateTime Timestamp
    {
      get { return session.Timestamp; }
    }

    public SortSpecification<KeyValuePair<AlertInformation, int>> CurrentSort
    {
      get; 
      set;
    }

    #endregion

    #region Implementation of IDataPoller<SessionUsageSnapshot>

    protected override void Update(SessionUsageSnapshot snapshot)
    {
      // A missing snapshot leaves every previously polled value unchanged.
      if (snapshot == null)
      {
        return;
      }
      Duration = snapshot.Duration;
      EntitiesLoaded = snapshot.EntitiesLoaded;
      aggregatedAlerts = snapshot.AggregatedAlerts;

      // The raw dictionary is kept so CancelSorting can restore it. An active sort is reapplied
      // here so that a new poll does not undo the user's chosen order.
      unsortedAlerts = snapshot.AggregatedAlerts;
      if (CurrentSort.IsUndefined == false)
        aggregatedAlerts = sorter.Sort(aggregatedAlerts.ToList(), CurrentSort).ToDictionary(x => x.Key, x => x.Value);
    }

    protected override void OnActivate()
    {
      this.trackingService.Track("Sessions", "Usage", null);
    }

    #endregion

    public void Sort(string columnName)
    {
      // The resolver and the column name are set before sorting, and the current view is sorted
      // again from its present order.
      CurrentSort.SortColumnResolver = columnResolvers.Resolve(columnName);
      CurrentSort.ColumnName = columnName;

      aggregatedAlerts = sorter.Sort(aggregatedAlerts.ToList(), CurrentSort).ToDictionary(x => x.Key, x => x.Value);
    }

    public void CancelSorting()
    {
      // Marking the sort undefined stops Update from sorting later snapshots; the last received
      // order is restored at once.
      CurrentSort.IsUndefined = true;
      CurrentSort.ColumnName = "";
      aggregatedAlerts = unsortedAlerts;
    }
  }
}
