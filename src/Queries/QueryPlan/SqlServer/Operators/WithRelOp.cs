/*
 * Default for operators fed by RelOp inputs: each direct RelOp child, in document order, becomes a
 * child step, and other elements are skipped.
 */
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class WithRelOp : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            foreach (var child in element.Elements(ns + "RelOp"))
            {
                step.Add(service.Generate(child));
            }
        }
    }
}
