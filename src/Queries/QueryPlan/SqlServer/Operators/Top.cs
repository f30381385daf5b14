/*
 * Top step: RelOp children are attached as in WithRelOp. The Rows and IsPercent attributes, when
 * the element had them, are then copied from AllProperties to VisibleProperties.
 */
namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class Top : WithRelOp
    {
        public override void Generate(System.Xml.Linq.XElement element, QueryPlanStep step, IElementOperationService service)
        {
            base.Generate(element, step, service);

            string rows;
            if(step.AllProperties.TryGetValue("Rows", out rows))
            {
                step.VisibleProperties["Rows"] = rows;
            }
            string isPercent;
            if (step.AllProperties.TryGetValue("IsPercent", out isPercent))
            {
                step.VisibleProperties["IsPercent"] = isPercent;
            }
        }
    }
}
