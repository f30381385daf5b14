/*
 * Polls the backend for statistics snapshots at most every five seconds and shows one snapshot at
 * a time, with Next and Previous cycling through them. The shown snapshot's entries become
 * StatisticEntry objects sorted by key, with each key turned into spaced words. When the entry
 * count stays the same, existing entries are updated in place through a key lookup, so bound views
 * keep the same objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public class StatisticsModel : PollingBase
	{
		private readonly ApplicationModel model;
		private int currentIndex;
		private DateTime lastUpdate;
		private StatisticsSnapshot[] statisticsSet;
		private readonly Dictionary<string, string> keysToWordsCache = new Dictionary<string, string>();
		private Dictionary<string, object> currentStatisticsSet = new Dictionary<string, object>();
		private readonly Dictionary<string, StatisticEntry> statisticLookup = new Dictionary<string, StatisticEntry>();
		/// <summary>
		/// Inserts a space after a lowercase letter followed by a capital, or after a capital that
		/// begins a new capitalized word: QueryCount becomes Query Count, and SQLStatements becomes
		/// SQL Statements.
		/// </summary>
		private static readonly Regex pascalCaseToWords = new Regex("([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", RegexOptions.Compiled);

		public StatisticsModel(ApplicationModel model)
		{
			this.model = model;
			SortedStatistics = new List<StatisticEntry>();
			Activate();
		}

        public bool ShouldRemindToEnableStatistics
        {
            get
            {
                // Reminds the user to enable statistics when sessions exist but the current
                // snapshot has no entries.
                return model.Sessions.Count > 0 && (currentStatisticsSet == null || currentStatisticsSet.Count == 0);
            }
        }

        public List<StatisticEntry> SortedStatistics{ get; private set;}

		public bool CanNavigate
		{
			get
			{
				if (statisticsSet == null)
					return false;
				return statisticsSet.Length > 0;
			}
		}

		public StatisticsSnapshot[] AllStatistics
		{
			get { return statisticsSet; }
		}

		private string KeyToWordUsingCache(string key)
		{
			string value;
			if (keysToWordsCache.TryGetValue(key, out value))
				return value;
			value = pascalCaseToWords.Replace(key, "$1 ");
			keysToWordsCache[key] = value;
			return value;
		}

		public override void TimerTicked(object sender, EventArgs e)
		{
			// Throttles backend fetches to one every five seconds, whatever the timer rate.
			if (DateTime.Now - lastUpdate < TimeSpan.FromSeconds(5))
				return;
			lastUpdate = DateTime.Now;
			statisticsSet = model.Backend.Notifications.GetStatisticsSnapshots();
			SetCurrentStatistics();
			NotifyOfPropertyChange("ShouldRemindToEnableStatistics");
			NotifyOfPropertyChange("CanNavigate");
		}

	    public void Next()
		{
			if (statisticsSet.Length == 0)
				return;
			// Stepping past the last snapshot wraps back to the first.
			currentIndex++;
			if (currentIndex >= statisticsSet.Length)
				currentIndex = 0;
			SetCurrentStatistics();
		}

		private void SetCurrentStatistics()
		{
            if (statisticsSet == null)
                return;
            if (statisticsSet.Length == 0)
				return;
			// Clamps the index when a new fetch returned fewer snapshots than before: index 4 with
			// 3 snapshots becomes 2.
			if (currentIndex >= statisticsSet.Length)
				currentIndex = statisticsSet.Length - 1;
			if (statisticsSet[currentIndex] == null)
				return;
			currentStatisticsSet = statisticsSet[currentIndex].Statistics;
			DisplayName = statisticsSet[currentIndex].Name;
            // A changed entry count rebuilds both the list and the lookup; an equal count reuses
            // the existing entries and only updates their values by key.
            if (SortedStatistics.Count != currentStatisticsSet.Count)
                InitializeStatistics();
            else
                UpdateExistingStatistics();
			NotifyOfPropertyChange(() => DisplayName);
		}

        private void InitializeStatistics()
        {
            SortedStatistics.Clear();
            statisticLookup.Clear();
            StatisticEntry stat;
            // Ordered by the raw key, so display order follows the keys rather than the spaced
            // labels.
            foreach (var item in currentStatisticsSet.OrderBy(x => x.Key))
            {
                stat = new StatisticEntry(KeyToWordUsingCache(item.Key)) { Value = item.Value };
                SortedStatistics.Add(stat);
                statisticLookup.Add(item.Key, stat);
            }
        }

        private void UpdateExistingStatistics()
        {
            foreach (var item in currentStatisticsSet)
                statisticLookup[item.Key].Value = item.Value;
        }

		public void AddStatistic(string label, string value)
		{
			// Writes into the current snapshot's dictionary; Dictionary.Add throws if the label is
			// already present.
			currentStatisticsSet.Add(label, value);
		}

		public void Previous()
		{
			if (statisticsSet.Length == 0)
				return;
			currentIndex--;
			if (currentIndex < 0)
				currentIndex = statisticsSet.Length - 1;
			SetCurrentStatistics();
		}
	}

    public class StatisticEntry : PropertyChangedBase
    {
        private object value;

        public StatisticEntry(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }

        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                // Raises a change notification on every set, even when the value is unchanged.
                NotifyOfPropertyChange(() => Value);
            }
        }
    }
}
