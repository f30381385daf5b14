/*
 * Formats command-line mode can export its reports in. Json is the first value, so the one
 * default slot of ProfArguments.ReportFormat means JSON, matching its default file name.
 */
namespace HibernatingRhinos.Profiler.Client.Startup
{
    public enum ReportFormat
    {
        Json,
        Html,
        Xml
    }
}
