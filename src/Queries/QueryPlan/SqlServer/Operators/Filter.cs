/*
 * Filter step: the RelOp child is generated and attached. The Predicate's ScalarString is then
 * added to the name after a newline, and the enclosing RelOp's renaming keeps it.
 */
using System;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class Filter : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            var relOp = element.Element(ns + "RelOp");
            step.Add(service.Generate(relOp));

            var predicate = service.Generate(element.Element(ns + "Predicate"));
            step.Name = step.Name + Environment.NewLine + predicate.Name;
        }
    }
}
