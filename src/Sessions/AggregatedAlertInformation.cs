/*
 * Pairs an alert with its occurrence count, built either directly or from a dictionary entry. A
 * change notification is raised whenever Count is set, including during construction.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class AggregatedAlertInformation : PropertyChangedBase, IAggregatedAlertSnapshot
	{
		private int count;

		public AggregatedAlertInformation(KeyValuePair<AlertInformation, int> pair)
			: this(pair.Key, pair.Value)
		{
		}

		public AggregatedAlertInformation(AlertInformation alert, int count)
		{
			Alert = alert;
			Count = count;
		}

		public AlertInformation Alert { get; set; }

		public int Count
		{
			get { return count; }
			set
			{
				count = value;
				NotifyOfPropertyChange(() => Count);
			}
		}
	}
}
