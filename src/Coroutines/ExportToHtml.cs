/*
 * Builds a self-contained HTML report by filling an embedded HTML template. It inserts embedded
 * CSS chosen by the current profile and a block of JavaScript variable declarations built from
 * each report's JSON, the session list's JSON and a feature map. Execute does all the work
 * synchronously, writes the result to the supplied stream, disposes the stream and then raises
 * Completed as a Caliburn.Micro coroutine result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Sessions;

namespace HibernatingRhinos.Profiler.Client.Coroutines
{
    using System.Collections;

    public class ExportToHtml : IResult
    {
        private readonly Stream fileStream;
        private readonly IEnumerable<IReport> reports;
        private readonly SessionListModel sessions;


        public ExportToHtml(Stream fileStream, IEnumerable<IReport> reports, SessionListModel sessions)
        {
            this.fileStream = fileStream;
            this.reports = reports;
            this.sessions = sessions;
        }

        public void Execute(CoroutineExecutionContext context)
        {
            string template = GetReportTemplate();
            StringBuilder jsonReports = new StringBuilder();

            foreach (IReport report in reports)
            {
                string json = report.ExportReportToJsonString();
                // Each report becomes a top-level script variable named by its JsonReportName, for
                // example var x = {...};, so the template's script refers to it by that name.
                jsonReports.Append("var ").Append(report.JsonReportName).Append(" = ").Append(json).AppendLine(";").AppendLine();
            }
            jsonReports.Append("var queriesBySession = ").Append(sessions.ExportToJsonString()).AppendLine(";");

            jsonReports.AppendLine("var supportedFeatures = ");
            jsonReports.AppendLine("{");

            // Each SupportedFeatures value becomes a property set to the lowercased bool, giving
            // the script the literals true or false. Every line ends in a comma, and profileName
            // comes last without one, so the object literal closes without a trailing comma.
            foreach (SupportedFeatures feature in Enum.GetValues(typeof(SupportedFeatures)))
            {
                jsonReports.Append("\t").Append(feature).Append(": ").Append(Profile.Current.Supports(feature).ToString().ToLower()).AppendLine(",");
            }
            jsonReports.Append("\t").Append("profileName: '").Append(Profile.Current.ProfileName).AppendLine("'");

            jsonReports.AppendLine("};");

            // This is plain string substitution, so a marker absent from the template is skipped.
            // The date uses local time in the current culture's format.
            string content = template
                .Replace("/*{{report-css}}*/", GetExportCss())
                .Replace("{{report-name}}", Profile.CurrentProfile)
                .Replace("{{report-title}}", Profile.CurrentProfileDisplayName)
                .Replace("{{report-date}}", DateTime.Now.ToString())
                .Replace("{{report-root-url}}", Profile.Current.HomeUrl)
                .Replace("{{reports-as-json}}", jsonReports.ToString());

            // Disposing the writer already closes fileStream, and the later Dispose call repeats
            // that. Any exception before this point skips Completed and propagates to the caller.
            using (StreamWriter streamWriter = new StreamWriter(fileStream))
            {
                streamWriter.Write(content);
            }
            fileStream.Dispose();
            Completed(this, new ResultCompletionEventArgs());
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;

        private string GetExportCss()
        {
            // The stylesheet's resource name is built from the current profile name, so each
            // profile needs its own embedded CSS.
            using (Stream resourceStream =
                GetType().Assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports." + Profile.CurrentProfile + ".css"))
                using (var reader = new StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
        }

        private string GetReportTemplate()
        {
            using (Stream resourceStream =
                GetType().Assembly.GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Exports.ReportTemplate.html"))
                using (var reader = new StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
        }
    }
}
