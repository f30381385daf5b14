/*
 * The Statements element becomes the plan root, with each generated statement attached as its
 * child.
 */
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class Statements : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            HandleElements(step, element, service);
        }
    }
}
