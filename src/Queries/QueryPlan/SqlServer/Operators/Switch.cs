/*
 * Handles RelOp children as Concat does, then appends the Predicate's ScalarString to the name
 * after a newline, as Filter does.
 */
using System;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class Switch : Concat
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            base.Generate(element, step, service);

            var predicate = service.Generate(element.Element(ns + "Predicate"));
            step.Name = step.Name + Environment.NewLine + predicate.Name;
        }
    }
}
