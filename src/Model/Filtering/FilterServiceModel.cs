/*
 * Keeps the list of filters and decides whether a session or statement passes them. An item passes
 * unless a filter that is both active and valid rejects it, so an empty list passes everything.
 * PersistFilters copies the list into user settings and saves them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Model.Filtering
{
    public class FilterServiceModel
    {
        public FilterServiceModel()
        {
            Filters = new ObservableCollection<IFilter>();
        }

        /// <summary>
        /// Runs the same IsValidSession test as FilterOpenSession. It loops over a copy, so the
        /// collection may change while checking.
        /// </summary>
        public bool FilterClosedSession(IFilterableSessionSnapshot session)
        {
            foreach (var filter in Filters.ToArray())
            {
                if (filter.IsActive && filter.IsValid && filter.IsValidSession(session) == false)
                    return false;
            }
            return true;
        }

        public ObservableCollection<IFilter> Filters { get; set; }

        /// <summary>
        /// Replaces the saved filter list with the current one, then saves the settings.
        /// </summary>
        public void PersistFilters()
        {
            UserPreferencesHolder.UserSettings.Filters.Clear();
            UserPreferencesHolder.UserSettings.Filters.AddRange(Filters);
            UserPreferencesHolder.Save();
        }

        public bool FilterStatement(IFilterableStatementSnapshot statement)
        {
            foreach (var filter in Filters.ToArray())
            {
                if (filter.IsActive && filter.IsValid && filter.IsValidStatement(statement) == false)
                    return false;
            }
            return true;
        }

        public bool FilterOpenSession(IFilterableSessionSnapshot session)
        {
            foreach (var filter in Filters.ToArray())
            {
                if (filter.IsActive && filter.IsValid && filter.IsValidSession(session) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Assigns a new collection instead of clearing the old one, so anything still holding the
        /// old collection keeps its filters. The saved list then becomes empty.
        /// </summary>
        public void ClearFilters()
        {
            Filters = new ObservableCollection<IFilter>();
            PersistFilters();
        }
    }
}
