/*
 * Presents a fixed set of analysis reports with exactly one selected at a time. Selecting a report
 * deactivates the previous one and activates the new one, then fires a single registered callback
 * so the UI can recheck whether filtering applies. Clearing resets every report, not just the
 * selected one.
 */
using System.Collections.ObjectModel;
using HibernatingRhinos.Profiler.Client.Model.Reports;

namespace HibernatingRhinos.Profiler.Client.Model
{
    public class ReportPresenter : Presenter, ISupportFiltering
    {
        private readonly ObservableCollection<Report> reports;
        private Report selectedReport;
        private System.Action whenFilteringSupportedChanged;

        public ReportPresenter(params Report[] reports)
        {
            this.reports = new ObservableCollection<Report>(reports);
        }

        public override string Name
        {
            get { return "Analysis"; }
        }

        public System.Collections.Generic.ICollection<Report> Reports
        {
            get { return reports; }
        }

        /// <summary>
        /// Selection is lazy: the first read picks the first report and activates it, so at least
        /// one report must be passed to the constructor or this indexer throws.
        /// </summary>
        public Report SelectedReport
        {
            get
            {
                if (selectedReport == null)
                {
                    selectedReport = reports[0];
                    selectedReport.Activate();
                }
                return selectedReport;
            }
            set
            {
                if (selectedReport == value)
                    return;
                if (selectedReport != null)
                    selectedReport.Deactivate();
                selectedReport = value;
                if (selectedReport != null)
                    selectedReport.Activate();
                // The new report may differ in filtering support, so the one stored callback is
                // told after every actual change of selection.
                if (whenFilteringSupportedChanged != null)
                    whenFilteringSupportedChanged();
            }
        }

        public override void Clear()
        {
            // Each report is cleared and then its TimerTicked handler is invoked directly, rather
            // than waiting for the next timer tick.
            foreach (Report report in reports)
            {
                report.Clear();
                report.TimerTicked(this, System.EventArgs.Empty);
            }
        }

        public bool FilteringSupported
        {
            get
            {
                // Reading SelectedReport here can itself trigger the lazy first selection and
                // activation.
                if (SelectedReport == null) return false;
                return SelectedReport.FilteringSupported;
            }
        }

        public void CallWhenFilteringSupportedChanged(System.Action action)
        {
            // Only one callback is kept; a later call replaces the earlier one.
            whenFilteringSupportedChanged = action;
        }
    }
}
