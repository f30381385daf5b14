/*
 * Base for items that carry a selection flag and a display name, with change notification for
 * bindings. The setters notify even when the value is unchanged, and NonSerialized excludes both
 * fields from binary serialization.
 */
using System;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public abstract class SelectionBase : PropertyChangedBase
    {
        [NonSerialized]
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        [NonSerialized]
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}
