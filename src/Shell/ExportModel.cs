/*
 * Writes the current sessions and every injected report to a caller-supplied stream as HTML, XML
 * or JSON, after recording the export with the tracking service. Execute picks one of three nested
 * exporters by format. Each exporter calls TimerTicked on every report before asking the report
 * for its own export form. The HTML exporter fills a per-profile embedded template with variable
 * declarations and CSS, while the XML and JSON exporters build an element or object tree and
 * serialize it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Startup;
using HibernatingRhinos.Profiler.Client.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class ExportModel
    {
        private readonly IEnumerable<IReport> reports;
        private readonly SessionListModel sessions;
        private readonly ITrackingService trackingService;

        public ExportModel(IEnumerable<IReport> reports, SessionListModel sessions, ITrackingService trackingService)
        {
            this.reports = reports;
            this.sessions = sessions;
            this.trackingService = trackingService;
        }

        public void Execute(Stream file, ReportFormat format)
        {
            // Tracking happens before the format switch, so an unsupported format is still
            // recorded before the exception is thrown.
            trackingService.Track("Reports", "Export", format.ToString(), null);
            switch(format)
            {
                case ReportFormat.Html:
                    new ExportToHtml(file, reports, sessions).Execute();
                    break;
                case ReportFormat.Xml:
                    new ExportToXml(file, reports, sessions).Execute();
                    break;
                case ReportFormat.Json:
                    new ExportToJson(file, reports, sessions).Execute();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(format.ToString());
            }
        }

        private class ExportToHtml
        {
            private readonly Stream fileStream;
            private readonly IEnumerable<IReport> reports;
            private readonly SessionListModel sessions;

            public ExportToHtml(
                Stream fileStream, IEnumerable<IReport> reports, SessionListModel sessions)
            {
                this.fileStream = fileStream;
                this.reports = reports;
                this.sessions = sessions;
            }

            public void Execute()
            {
                var template = GetReportTemplate();
                var jsonReports = new StringBuilder();
                foreach(var report in reports)
                {
                    // TimerTicked is invoked directly, with the exporter as sender and empty args,
                    // before each report is exported; the XML and JSON exporters do the same.
                    report.TimerTicked(this, EventArgs.Empty);
                    var json = report.ExportReportToJsonString();
                    // Each report becomes text such as var name = {...}; followed by a blank line,
                    // using the report's JsonReportName as the variable name.
                    jsonReports.Append("var ").Append(report.JsonReportName).Append(" = ")
                        .Append(json)
                        .AppendLine(";")
                        .AppendLine();
                }
                jsonReports.Append("var queriesBySession = ").Append(sessions.ExportToJsonString()).AppendLine(";");
                jsonReports.AppendLine("var supportedFeatures = ");
                jsonReports.AppendLine("{");

                // Writes one entry per SupportedFeatures value as name: true or false in lower
                // case for the current profile. Each of these entries ends with a comma, and the
                // profileName entry written last closes the object without one.
                foreach (SupportedFeatures value in Enum.GetValues(typeof(SupportedFeatures)))
                {
                    jsonReports.Append("\t").Append(value).Append(": ")
                        .Append(Profile.Current.Supports(value).ToString().ToLower())
                        .AppendLine(",");
                }
                jsonReports.Append("\t").Append("profileName: '").Append(Profile.Current.ProfileName).AppendLine("'");
                
                jsonReports.AppendLine("};");

                var output = template
                    .Replace("/*{{report-css}}*/", GetExportCss())
                    .Replace("{{report-name}}", Profile.CurrentProfile)
                    .Replace("{{report-title}}", Profile.CurrentProfileDisplayName)
                    .Replace("{{report-date}}", DateTime.Now.ToString())
                    .Replace("{{report-root-url}}", Profile.Current.HomeUrl.Replace("http://", "https://"))
                    .Replace("{{reports-as-json}}", jsonReports.ToString());
                // Disposing the StreamWriter also closes the caller's stream, so the stream cannot
                // be used after Execute returns.
                using(var writer = new StreamWriter(fileStream))
                {
                    writer.Write(output);
                }
            }

            private string GetExportCss()
            {
                // For a profile X the resource is Exports.X.css. If no such resource exists,
                // GetManifestResourceStream returns null and the StreamReader constructor throws.
                using(var stream = GetType().Assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports." + Profile.CurrentProfile + ".css"))
                using(var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }

            private string GetReportTemplate()
            {
                // For a profile X the resource is Exports.XReportTemplate.html, with no dot before
                // ReportTemplate; a missing resource fails the same way as the CSS lookup.
                using(var stream = GetType().Assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports." + Profile.CurrentProfile + "ReportTemplate.html"))
                using(var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        public class ExportToXml
        {
            private readonly Stream fileStream;
            private readonly IEnumerable<IReport> reports;
            private readonly SessionListModel sessions;
            private static readonly ILog logger = LogManager.GetLog(typeof(ExportToXml));

            /// <summary>
            /// Recomputed from the current profile on each access, so the profile name becomes part
            /// of the namespace URI.
            /// </summary>
            public static XNamespace Namespace =>
                "http://reports.hibernatingrhinos.example/" + Profile.CurrentProfile + ".Profiler/2020/05";

            public ExportToXml(
                Stream fileStream, IEnumerable<IReport> reports, SessionListModel sessions)
            {
                this.fileStream = fileStream;
                this.reports = reports;
                this.sessions = sessions;
            }

            public void Execute()
            {
                // Sessions come first under the root element, then one child per report in
                // enumeration order.
                var root = new XElement(Namespace + "report");

                root.Add(sessions.Export());
                foreach(var report in reports)
                {
                    report.TimerTicked(this, EventArgs.Empty);
                    root.Add(report.ExportReportToXml());
                }

                try
                {
                    // XDocument.Save writes without closing the stream, unlike the HTML and JSON
                    // exporters; any failure is logged and rethrown with its original stack.
                    new XDocument(root).Save(fileStream);
                }
                catch(Exception e)
                {
                    logger.Error(e);
                    throw;
                }
            }
        }

        public class ExportToJson
        {
            private readonly Stream fileStream;
            private readonly IEnumerable<IReport> reports;
            private readonly SessionListModel sessions;
            private static readonly ILog logger = LogManager.GetLog(typeof(ExportToJson));

            public ExportToJson(
                Stream fileStream, IEnumerable<IReport> reports, SessionListModel sessions)
            {
                this.fileStream = fileStream;
                this.reports = reports;
                this.sessions = sessions;
            }

            public void Execute()
            {
                var root = new JObject();
                // The sessions key is the profile's translation of "[[sessions]]", so its name can
                // differ per profile, while the reports sit under the fixed "analysis" key.
                root.Add(Profile.Current.Translate("[[sessions]]"), sessions.ExportToJson());

                var analysis = new JObject();
                foreach(var report in reports)
                {
                    report.TimerTicked(this, EventArgs.Empty);
                    // JObject.Add throws if two reports share a JsonReportName, since property
                    // names in one object must be unique.
                    analysis.Add(report.JsonReportName, report.ExportReportToJson());
                }

                root.Add("analysis", analysis);

                try
                {
                    // Disposing both writers in nested order flushes the JSON and closes the
                    // caller's stream; write errors are logged and rethrown.
                    using(var writer = new StreamWriter(fileStream))
                    {
                        using(var jsonWriter = new JsonTextWriter(writer))
                        {
                            root.WriteTo(jsonWriter);
                        }
                    }
                }
                catch(Exception e)
                {
                    logger.Error(e);
                    throw;
                }
            }
        }
    }
}
