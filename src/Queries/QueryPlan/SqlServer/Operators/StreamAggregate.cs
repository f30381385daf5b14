/*
 * Attaches only the first RelOp child as a step; the stream aggregate's other child elements are
 * not visited.
 */
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class StreamAggregate : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            var relOp = element.Element(ns + "RelOp");
            step.Add(service.Generate(relOp));
        }
    }
}
