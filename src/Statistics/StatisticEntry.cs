/*
 * Holds one labelled statistic whose value raises a change notification on every set, so bound
 * rows can refresh in place instead of being replaced.
 */
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Statistics
{
    using System.Linq.Expressions;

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
            get { return value; }
            set
            {
                this.value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }
}
