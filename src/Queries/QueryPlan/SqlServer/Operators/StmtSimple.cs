/*
 * Statement step named by StatementType, showing StatementText and its cost. Its QueryPlan and top
 * RelOp attributes join this same step, and that RelOp's children become its children.
 */
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class StmtSimple : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            step.Name = step.AllProperties["StatementType"];
            step.VisibleProperties["Statement"] = step.AllProperties["StatementText"];
            string cost;
            if (step.AllProperties.TryGetValue("StatementSubTreeCost", out cost))
            {
                step.VisibleProperties["Cost"] = cost;
            }

            // Without a QueryPlan element the step stays a childless statement summary.
            var queryPlan = element.Element(ns + "QueryPlan");
            if (queryPlan == null)
                return;
            AddAttributes(queryPlan, step);

            var relOp = queryPlan.Element(ns + "RelOp");
            // A RelOp EstimatedTotalSubtreeCost here overwrites the Cost set above.
            AddAttributes(relOp, step);
            HandleWarning(step, relOp);
            HandleElements(step, relOp, service);
        }
    }
}
