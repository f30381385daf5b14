/*
 * Placeholder tokens that mark where report content goes in export templates; the CSS token is
 * written as a CSS comment, so an unfilled stylesheet still parses.
 */
namespace HibernatingRhinos.Profiler.Client.Exports
{
	public class ExportConsts
	{
		public const string ReportCss = "/*{{report-css}}*/";

		public const string ReportName = "{{report-name}}";
		public const string ReportTitle = "{{report-title}}";
		public const string ReportDate = "{{report-date}}";
		public const string ReportRootUrl = "{{report-root-url}}";

		public const string ReportsAsJson = "{{reports-as-json}}";

	}
}
