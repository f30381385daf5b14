/*
 * Names the step with the ScalarString of the ScalarOperator child; Filter, Switch and IndexScan
 * read that Name as predicate text.
 */
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class Predicate : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            var scalarOperator = element.Element(ns + "ScalarOperator");
            step.Name = scalarOperator.Attribute("ScalarString").Value;
        }
    }
}
