/*
 * Conducts two screens, the session list and the report list, with one active at a time. On
 * initialization both are added as items and the session list is activated before the base
 * initialization runs. Clear empties both lists, and ClearExcept keeps the given sessions but
 * still clears all reports.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class NavigatorModel : Conductor<IScreen>.Collection.OneActive
    {
        public NavigatorModel(SessionListModel sessions, ReportListModel reports)
        {
            Sessions = sessions;
            Reports = reports;
        }

        public SessionListModel Sessions { get; private set; }
        public ReportListModel Reports { get; private set; }

        protected override void OnInitialize()
        {
            Items.Add(Sessions);
            Items.Add(Reports);
            ActivateItem(Sessions);
            base.OnInitialize();
        }

        public void Clear()
        {
            Sessions.Clear();
            Reports.Clear();
        }

        public void ClearExcept(Guid[] sessionIds)
        {
            Sessions.ClearExcept(sessionIds);
            Reports.Clear();
        }
    }
}
