/*
 * Merges a RelOp element with its operator child into one step, renamed from PhysicalOp and
 * LogicalOp. For example, "Hash Match" gets "(Inner Join)" on the next line, while matching values
 * give just "Index Seek".
 */
using System;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class RelOp : AbstractElementOperation
    {
        public override void Generate(XElement element, QueryPlanStep step, IElementOperationService service)
        {
            HandleWarning(step, element);
            HandleElements(step, element, service);
            // Child 0 is the first child that was not ignored. Any predicate line in its name is
            // kept after the new name.
            step.MergeWithChild(0);
            var newLineIndex = step.Name.IndexOf(Environment.NewLine);
            var predicate = newLineIndex < 0 ? "" : step.Name.Substring(newLineIndex);
            if (step.AllProperties["PhysicalOp"] == step.AllProperties["LogicalOp"])
            {
                step.Name = step.AllProperties["PhysicalOp"] + predicate;
                return;
            }
            step.Name = step.AllProperties["PhysicalOp"] + Environment.NewLine + "(" + step.AllProperties["LogicalOp"] + ")" + predicate;
        }
    }
}
