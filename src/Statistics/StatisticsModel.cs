/*
 * Polls the backend for statistics snapshots at most once every five seconds and shows one
 * snapshot at a time; Next and Previous cycle through them with wrap-around. Each key of the shown
 * snapshot becomes a StatisticEntry row. Rows are sorted by key and labelled by splitting
 * PascalCase keys into words. When the number of keys changes, the rows are rebuilt; otherwise
 * they are updated in place through a key lookup. DisplayName shows the snapshot's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Sessions;

namespace HibernatingRhinos.Profiler.Client.Statistics
{
    using Tracking;

    public class StatisticsModel : PollingScreen
    {
        private readonly SessionListModel sessionList;
        /// <summary>
        /// Maps raw keys to display labels. It is never cleared, so it grows with every distinct
        /// key seen.
        /// </summary>
        private readonly Dictionary<string, string> keysToWordsCache = new Dictionary<string, string>();
        private readonly BackendBridge backendBridge;
        /// <summary>
        /// May point past the end after a poll returns fewer snapshots; SetCurrentStatistics clamps
        /// it.
        /// </summary>
        private int currentIndex;
        private DateTime lastUpdate;

        /// <summary>
        /// Maps raw keys to the rows in SortedStatistics; InitializeStatistics rebuilds both
        /// together so they stay in step.
        /// </summary>
        private readonly Dictionary<string, StatisticEntry> statisticLookup = new Dictionary<string, StatisticEntry>();

        public StatisticsModel(BackendBridge backendBridge,
            SessionListModel sessionList)
        {
            this.backendBridge = backendBridge;
            this.sessionList = sessionList;
            DisplayName = string.Empty;
            SortedStatistics = new BindableCollection<StatisticEntry>();
        }

        public bool ShouldRemindToEnableStatistics
        {
            get
            {
                // True when more than one session exists but the shown snapshot has no statistics.
                return sessionList.Sessions.Count() > 1 && (currentStatisticsSet == null || currentStatisticsSet.Count == 0);
            }
        }


        private Dictionary<string, object> currentStatisticsSet = new Dictionary<string, object>();
        public BindableCollection<StatisticEntry> SortedStatistics { get; private set; }

        public bool CanNavigate
        {
            get
            {
                if (AllStatistics == null)
                    return false;
                return AllStatistics.Length != 0;
            }
        }

        public StatisticsSnapshot[] AllStatistics { get; set; }

        private string KeyToWordUsingCache(string key)
        {
            string val;
            if (keysToWordsCache.TryGetValue(key, out val))
                return val;
            // Inserts a space after each matched letter. Example: "MaxQueryCount" becomes "Max
            // Query Count", and "SQLStatements" becomes "SQL Statements".
            val = PascalCaseToWords.Replace(key, "$1 ");
            keysToWordsCache[key] = val;
            return val;
        }


        public override void TimerTicked(object sender, EventArgs e)
        {
            // The timer can tick more often than this; polls closer together than five seconds are
            // skipped.
            if (DateTime.Now - lastUpdate < TimeSpan.FromSeconds(5))
                return;
            lastUpdate = DateTime.Now;
            AllStatistics = backendBridge.Notifications.GetStatisticsSnapshots();
            SetCurrentStatistics();
            NotifyOfPropertyChange(() => ShouldRemindToEnableStatistics);
            NotifyOfPropertyChange(() => CanNavigate);
        }

        public void Next()
        {
            // Moving past the last snapshot wraps to index 0.
            if (AllStatistics.Length == 0)
                return;
            currentIndex++;
            if (currentIndex >= AllStatistics.Length)
                currentIndex = 0;
            SetCurrentStatistics();
        }

        private void SetCurrentStatistics()
        {
            if (AllStatistics == null)
                return;
            if (AllStatistics.Length == 0)
                return;
            // Example: index 3 is shown and a poll returns two snapshots, so index 1, the last
            // one, is shown.
            if (currentIndex >= AllStatistics.Length)
                currentIndex = AllStatistics.Length - 1;
            if (AllStatistics[currentIndex] == null)
                return;
            currentStatisticsSet = AllStatistics[currentIndex].Statistics;
            DisplayName = AllStatistics[currentIndex].Name;
            // Equal counts are taken to mean the same keys. Values are then copied into the
            // existing rows by key, and keys missing from the lookup are skipped.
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
            // Sorting by raw key fixes the row order; labels come through the cache.
            foreach (var item in currentStatisticsSet.OrderBy(x => x.Key))
            {
                var stat = new StatisticEntry(KeyToWordUsingCache(item.Key))
                {
                    Value = item.Value
                };
                SortedStatistics.Add(stat);
                statisticLookup.Add(item.Key, stat);
            }
        }

        private void UpdateExistingStatistics()
        {
            foreach (var stat in currentStatisticsSet)
            {
                StatisticEntry existingStat;
                if (statisticLookup.TryGetValue(stat.Key, out existingStat))
                    existingStat.Value = stat.Value;
            }
        }

        public void Previous()
        {
            if (AllStatistics.Length == 0)
                return;
            currentIndex--;
            // Moving before index 0 wraps to the last snapshot.
            if (currentIndex < 0)
                currentIndex = AllStatistics.Length - 1;
            SetCurrentStatistics();
        }

        /// <summary>
        /// Does nothing; refreshes happen only when TimerTicked passes its five-second check.
        /// </summary>
        public override void ForceUpdate()
        {
        }

        /// <summary>
        /// Matches a lowercase letter followed by an uppercase one, or an uppercase letter that
        /// starts an uppercase-then-lowercase pair, which marks word boundaries in acronyms.
        /// </summary>
        private static readonly Regex PascalCaseToWords =
            new Regex(@"([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))");
    }
}
