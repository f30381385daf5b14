/*
 * Shows the selected statement's alerts and names its tab after their count: "N ALERTS" above one,
 * "1 ALERT" for one, and "NO ALERTS" when the collection is null or empty.
 */
using System.Collections.ObjectModel;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class StatementAlertsModel : ScreenWithoutViewCache, IStatementSummaryScreen
	{
		private ObservableCollection<StatementAlert> alerts;

        public StatementAlertsModel()
		{
			AlertsStatusCheck();
		}

		public ObservableCollection<StatementAlert> Alerts
		{
			get { return alerts; }
			set
			{
				alerts = value;
				NotifyOfPropertyChange(() => Alerts);
				AlertsStatusCheck();
            }
		}

		public void UpdateStatement(IStatementModel model)
		{
			if(model == null)
			{
				Alerts = null;
				return;
			}
			// Takes the statement's own collection rather than a copy, so Clear empties that
			// statement's alerts.
			Alerts = model.Alerts;
		}

	    public void Clear()
	    {
	        if (Alerts != null)
	        {
	            Alerts.Clear();
	        }
	        AlertsStatusCheck();
	    }

		/// <summary>
		/// Called from the constructor as well, so a new screen starts as "NO ALERTS".
		/// </summary>
		private void AlertsStatusCheck()
		{
			if (Alerts != null && Alerts.Count > 1)
			{
				DisplayName = Alerts.Count + " ALERTS";
                return;
			}

			if (Alerts != null && Alerts.Count == 1)
			{
				DisplayName = Alerts.Count + " ALERT";
                return;
			}
			DisplayName = "NO ALERTS";
        }
    }
}
