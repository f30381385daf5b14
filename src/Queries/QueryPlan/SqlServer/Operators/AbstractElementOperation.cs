/*
 * Base for the showplan operator classes. Its helpers copy element attributes onto a step,
 * generate child elements through the service, and show the NoJoinPredicate warning.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public abstract class AbstractElementOperation : IElementOperation
    {
        public abstract void Generate(XElement element, QueryPlanStep step, IElementOperationService service);

        /// <summary>
        /// Uses Add, so an attribute name already present in AllProperties throws
        /// ArgumentException. Callers that load several elements into one step depend on their
        /// names not clashing.
        /// </summary>
        protected void AddAttributes(XElement element, QueryPlanStep queryPlanStep)
        {
            foreach (var attribute in element.Attributes())
                queryPlanStep.AllProperties.Add(attribute.Name.LocalName, attribute.Value);

            //show cost as if it were here
            string cost;
            if (queryPlanStep.AllProperties.TryGetValue("EstimatedTotalSubtreeCost", out cost))
            {
                queryPlanStep.VisibleProperties["Cost"] = cost;
            }
        }

        /// <summary>
        /// Visits every child element in any namespace; ignored ones come back null and Add skips
        /// them.
        /// </summary>
        protected void HandleElements(QueryPlanStep step, XElement relOp, IElementOperationService service)
        {
            foreach (var element in relOp.Elements())
            {
                step.Add(service.Generate(element));
            }
        }

        protected void HandleWarning(QueryPlanStep step, XElement relOp)
        {
            var element = relOp.Element(ns + "Warnings");
            if (element == null)
                return;
            var noJoinPredicate = element.Attribute("NoJoinPredicate");
            if (noJoinPredicate == null)
                return;
            step.VisibleProperties["No Join Predicate"] = noJoinPredicate.Value;
        }

        protected static string GetAttributeValue(XElement objElement, string name)
        {
            var att = objElement.Attribute(name);
            return att == null ? null : att.Value;
        }

        protected readonly XNamespace ns = XNamespace.Get("http://schemas.microsoft.com/sqlserver/2004/07/showplan");
        /// <summary>
        /// Puts a space after a lowercase letter that precedes a capital, or between a run of
        /// capitals and the capital that begins the next word, e.g. "RelOp" to "Rel Op" and
        /// "XMLIndex" to "XML Index".
        /// </summary>
        protected static readonly Regex PascalCaseToWords = new Regex("([a-z](?=[A-Z])|[A-Z](?=[A-Z][a-z]))", RegexOptions.Compiled);
    }
}
