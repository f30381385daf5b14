/*
 * Coroutine step that exports the given reports and session data to a stream in the chosen report
 * format. The constructor only stores its arguments. Execute builds an ExportModel from them, runs
 * the export synchronously and then raises Completed so the coroutine can continue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Shell;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Coroutines
{
    public class ExportCoroutine : IResult
    {
        private readonly Stream fileStream;
        private readonly ReportFormat format;
        private readonly IEnumerable<IReport> reports;
        private readonly SessionListModel sessions;
        private readonly ITrackingService tracking;

        public ExportCoroutine(Stream fileStream, ReportFormat format, IEnumerable<IReport> reports, SessionListModel sessions, ITrackingService tracking)
        {
            this.fileStream = fileStream;
            this.format = format;
            this.reports = reports;
            this.sessions = sessions;
            this.tracking = tracking;
        }

        public void Execute(CoroutineExecutionContext context)
        {
            new ExportModel(reports, sessions, tracking).Execute(fileStream, format);
            // Completed is raised without a null check, so a handler must be attached before
            // Execute runs. If the export throws, the exception propagates and Completed is not
            // raised.
            Completed(this, new ResultCompletionEventArgs());
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;
    }
}
