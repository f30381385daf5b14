/*
 * Leaf for scans and seeks. The Object's IndexKind, when present, prefixes the name, e.g.
 * "Clustered Index Scan". Index shows the object's path, and a Predicate child becomes the
 * Condition property. Nothing is attached below it, and an Object child is required.
 */
using System.Linq;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class IndexScan : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            var obj = element.Element(ns + "Object");
            var indexKind = obj.Attribute("IndexKind");
            if (indexKind != null)
                step.Name = indexKind.Value + " " + step.Name;
            // Absent attributes are skipped, so only Schema "[dbo]" and Table "[T]" give
            // "[dbo].[T]".
            step.VisibleProperties["Index"] = string.Join(".",
                new[]
                {
                    GetAttributeValue(obj, "Database"),
                    GetAttributeValue(obj, "Schema"),
                    GetAttributeValue(obj, "Table"),
                    GetAttributeValue(obj, "Index"),
                }.Where(x => x != null).ToArray());

            var predicate = element.Element(ns + "Predicate");
            if (predicate != null)
            {
                var condition = service.Generate(predicate);
                step.VisibleProperties["Condition"] = condition.Name;
            }
        }
    }
}
