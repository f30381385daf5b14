using System.Collections.Generic;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public class AggregatedAlertInformation : IAggregatedAlertSnapshot
	{
		public AggregatedAlertInformation(KeyValuePair<AlertInformation, int> pair)
		{
			Alert = pair.Key;
			Count = pair.Value;
		}

		public AlertInformation Alert { get; set; }

		public int Count { get; set; }
	}
}
