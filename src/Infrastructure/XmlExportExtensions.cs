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
            var xmlDuration = new XElement(ReportBase.Namespace + "duration");
            if (queryDuration.InDatabase.HasValue)
                xmlDuration.Add(new XAttribute("database-only", queryDuration.InDatabase));
            if (queryDuration.InNHibernate.HasValue)
                xmlDuration.Add(new XAttribute("with-materialization", queryDuration.InNHibernate));

            return xmlDuration;
        }

        public static XElement ToXml(this IStatementModel y)
        {
            if (y is CosmosOperationModel operation)
            {
                return new XElement(ReportBase.Namespace + "operation",
                    y.Duration.Value.ToXml("duration"),
                    new XElement(ReportBase.Namespace + "operation-type", operation.OperationType),
                    new XElement(ReportBase.Namespace + "resource-type", operation.ResourceType),
                    new XElement(ReportBase.Namespace + "container-name", operation.CollectionName),
                    ((int?) operation.CountOfRows.FirstOrDefault()).ToXml("items-count"),
                    operation.RequestCharge.ToXml("request-charge"),
                    new XElement(ReportBase.Namespace + "formatted-operation-info", y.Text),
                    new XElement(ReportBase.Namespace + "short-operation-info", y.ShortText),
                    new XElement(ReportBase.Namespace + "alerts", y.Alerts.Select(z => z.ToXml()))
                );
            }

            var xmlSql = new XElement(ReportBase.Namespace + "query",
                new XAttribute("is-cached", y.IsCached),
                new XAttribute("is-ddl", y.IsDDL),
                y.Duration.ToXml(),
                new XElement(ReportBase.Namespace + "formatted-sql", y.Text),
                new XElement(ReportBase.Namespace + "short-sql", y.ShortText),
                new XElement(ReportBase.Namespace + "alerts", y.Alerts.Select(z => z.ToXml()))
            );
            if (y.CountOfRows.Length > 0)
            {
                xmlSql.Add(
                    new XElement(ReportBase.Namespace + "row-counts",
                        y.CountOfRows.Select(i => new XElement(ReportBase.Namespace + "row-count", i))));
            }

            return xmlSql;
        }


        public static XElement ToXml(this double? y, string element)
        {
            var xmlElement = new XElement(ReportBase.Namespace + element);
            if (y.HasValue)
            {
                xmlElement.Add(y.ToString());
            }

            return xmlElement;
        }

        public static XElement ToXml(this int? y, string element)
        {
            var xmlElement = new XElement(ReportBase.Namespace + element);
            if (y.HasValue)
            {
                xmlElement.Add(y.ToString());
            }

            return xmlElement;
        }

        public static XElement ToXml(this StatementAlert z)
        {
            return new XElement(ReportBase.Namespace + "alert",
                new XAttribute("title", z.Title),
                new XAttribute("severity", z.Severity),
                new XAttribute("help-topic", z.HelpTopic));
        }
    }
}
