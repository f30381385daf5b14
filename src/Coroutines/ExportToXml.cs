/*
 * Exports all sessions and reports into one XML document under a profile-specific namespace and
 * saves it to the supplied stream as a Caliburn.Micro coroutine result. Sessions are added first,
 * then each report in list order. Save failures are logged and passed back as Completed's Error
 * instead of being thrown.
 */
using System;
using System.IO;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Coroutines
{
    public class ExportToXml : IResult
    {
        private readonly Stream fileStream;
        private readonly ReportListModel reports;
        private readonly SessionListModel sessions;

        private static readonly ILog logger = LogManager.GetLog(typeof (ExportToXml));

        public ExportToXml(Stream fileStream, ReportListModel reports, SessionListModel sessions)
        {
            this.fileStream = fileStream;
            this.reports = reports;
            this.sessions = sessions;
        }

        /// <summary>
        /// The namespace URI embeds the current profile name, so documents from different profiles
        /// use different namespaces.
        /// </summary>
        public static XNamespace Namespace
        {
            get { return XNamespace.Get("http://reports.hibernatingrhinos.com/" + Profile.CurrentProfile + ".Profiler/2009/10"); }
        }

        public void Execute(CoroutineExecutionContext context)
        {
            var document = new XElement(Namespace + "report");
            document.Add(sessions.Export());

            // Each report is ticked once through its IPoller interface before it is exported. A
            // report that doesn't implement IPoller makes that cast throw, outside the try below.
            foreach (IReport report in reports.Items)
            {
                ((IPoller)report).TimerTicked(this, EventArgs.Empty);
                document.Add(report.ExportReport());
            }
            Exception error = null;
            try
            {
                using (fileStream)
                {
                    new XDocument(document).Save(fileStream);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                error = exception;
            }
            Completed(this, new ResultCompletionEventArgs { Error = error });
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;
    }
}
