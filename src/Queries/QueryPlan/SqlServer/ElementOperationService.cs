/*
 * Turns one showplan XML element into a QueryPlanStep and lets an operator class named after the
 * element fill it in. Operators call back into Generate for their child elements, so this
 * recursion builds the whole plan.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer
{
    public class ElementOperationService : AbstractElementOperation, IElementOperationService
    {
        public QueryPlanStep Generate(XElement element)
        {
            // Returning null drops the element, because QueryPlanStep.Add skips null.
            if (elementsToIgnore.Contains(element.Name.LocalName))
                return null;
            // Element "NestedLoops" resolves to class Operators.NestedLoops in this namespace; an
            // element with no such class throws.
            var type = Type.GetType(GetType().Namespace + ".Operators." + element.Name.LocalName);
            if (type == null)
                throw new InvalidOperationException("No processor for " + element.Name.LocalName);

            var op = (IElementOperation)Activator.CreateInstance(type);
            // PascalCaseToWords spaces the name, e.g. "NestedLoops" becomes "Nested Loops".
            var step = new QueryPlanStep
            {
                Name = PascalCaseToWords.Replace(element.Name.LocalName, "$1 ")
            };
            AddAttributes(element, step);

            op.Generate(element, step, this);

            return step;
        }

        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            throw new NotSupportedException();
        }

        private readonly HashSet<string> elementsToIgnore = new HashSet<string>
        {
            "OutputList",
            "MemoryFractions",
            "RunTimeInformation",
            "RunTimePartitionSummary",
            "InternalInfo",
            "Warnings",
            "DefinedValues", 
            "StmtUseDb"
        };
    }
}
