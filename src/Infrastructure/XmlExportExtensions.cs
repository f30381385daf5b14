/*
 * Turns statement models and their parts into XElements in ReportBase.Namespace for report export.
 * The statement converter branches on the model type: a Cosmos operation becomes an operation
 * element built mostly from child elements, and anything else becomes a query element with
 * attributes. Both embed their alerts through the alert converter. The nullable-number helpers
 * always return an element, left empty when there is no value.
 */
using System.Linq;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Reports;
using HibernatingRhinos.Profiler.Client.Statements;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class XmlExportExtensions
    {
        public static XElement ToXml(this QueryDuration queryDuration)
        {
            // Each timing becomes an attribute only when present. E.g. InDatabase 12 with
            // InNHibernate null gives a duration element carrying just database-only="12".
            var xmlDuration = new XElement(ReportBase.Namespace + "duration");
            if (queryDuration.InDatabase.HasValue)
                xmlDuration.Add(new XAttribute("database-only", queryDuration.InDatabase));
            if (queryDuration.InNHibernate.HasValue)
                xmlDuration.Add(new XAttribute("with-materialization", queryDuration.InNHibernate));

            return xmlDuration;
        }

        public static XElement ToXml(this IStatementModel statement)
        {
            if (statement is CosmosOperationModel operation)
            {
                // Only the first row count is written, as items-count. The duration's Value goes
                // through the nullable-number overload as a duration element.
                return new XElement(ReportBase.Namespace + "operation",
                    statement.Duration.Value.ToXml("duration"),
                    new XElement(ReportBase.Namespace + "operation-type", operation.OperationType),
                    new XElement(ReportBase.Namespace + "resource-type", operation.ResourceType),
                    new XElement(ReportBase.Namespace + "container-name", operation.CollectionName),
                    ((int?) operation.CountOfRows.FirstOrDefault()).ToXml("items-count"),
                    operation.RequestCharge.ToXml("request-charge"),
                    new XElement(ReportBase.Namespace + "formatted-operation-info", statement.Text),
                    new XElement(ReportBase.Namespace + "short-operation-info", statement.ShortText),
                    new XElement(ReportBase.Namespace + "alerts", statement.Alerts.Select(alert => alert.ToXml()))
                );
            }

            var xmlSql = new XElement(ReportBase.Namespace + "query",
                new XAttribute("is-cached", statement.IsCached),
                new XAttribute("is-ddl", statement.IsDDL),
                statement.Duration.ToXml(),
                new XElement(ReportBase.Namespace + "formatted-sql", statement.Text),
                new XElement(ReportBase.Namespace + "short-sql", statement.ShortText),
                new XElement(ReportBase.Namespace + "alerts", statement.Alerts.Select(alert => alert.ToXml()))
            );
            // row-counts is added only when there is at least one count, with one row-count child
            // per entry, so [3, 0] gives two children.
            if (statement.CountOfRows.Length > 0)
            {
                xmlSql.Add(
                    new XElement(ReportBase.Namespace + "row-counts",
                        statement.CountOfRows.Select(i => new XElement(ReportBase.Namespace + "row-count", i))));
            }

            return xmlSql;
        }


        public static XElement ToXml(this double? value, string element)
        {
            var xmlElement = new XElement(ReportBase.Namespace + element);
            if (value.HasValue)
            {
                // ToString uses the current culture, so a double such as 1.5 may be written with a
                // comma in some locales.
                xmlElement.Add(value.ToString());
            }

            return xmlElement;
        }

        public static XElement ToXml(this int? value, string element)
        {
            var xmlElement = new XElement(ReportBase.Namespace + element);
            if (value.HasValue)
            {
                xmlElement.Add(value.ToString());
            }

            return xmlElement;
        }

        public static XElement ToXml(this StatementAlert alert)
        {
            // XAttribute rejects null values, so the title, severity and help topic must all be
            // set.
            return new XElement(ReportBase.Namespace + "alert",
                new XAttribute("title", alert.Title),
                new XAttribute("severity", alert.Severity),
                new XAttribute("help-topic", alert.HelpTopic));
        }
    }
}
