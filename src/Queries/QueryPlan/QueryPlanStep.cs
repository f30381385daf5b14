/*
 * Node of the plan tree that every plan service here returns. It holds a name, VisibleProperties
 * for display, AllProperties for raw values, and children. Add keeps Parent links in step with the
 * children, and FindMatchingLevel walks those links back up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class QueryPlanStep
    {
        private readonly IList<QueryPlanStep> children;
        /// <summary>
        /// A step whose Name is exactly "Update" is never kept as a node; Add attaches its children
        /// in its place.
        /// </summary>
        private readonly HashSet<string> elementsToMerge = new HashSet<string>
        {
            "Update"
        };

        public QueryPlanStep()
        {
            VisibleProperties = new Dictionary<string, string>();
            AllProperties = new Dictionary<string, string>();
            children = new List<QueryPlanStep>();
        }

        public string Name { get; set; }

        public IEnumerable<QueryPlanStep> Children
        {
            get { return children;}
        }

        public IDictionary<string, string> VisibleProperties { get; set; }

        public IDictionary<string, string> AllProperties { get; set; }

        public int Level;

        /// <summary>
        /// Back link set by Add. It is skipped in JSON because following it from a child would lead
        /// back into the parent.
        /// </summary>
        [JsonIgnore]
        public QueryPlanStep Parent;

        public override string ToString()
        {
            return Name;
        }

        public void Add(QueryPlanStep step)
        {
            if (step == null)
                return;
            if (elementsToMerge.Contains(step.Name))
            {
                foreach (var child in step.Children)
                {
                    children.Add(child);
                    child.Parent = this;
                }
                return;
            }
            children.Add(step);
            step.Parent = this;
        }

        /// <summary>
        /// Folds the child at index into this step. It removes the child and copies its properties
        /// over this step's, with the child winning on a shared key. The child's children are
        /// appended through Add, and this step takes the child's Name.
        /// </summary>
        public void MergeWithChild(int index)
        {
            var step = children[index];
            children.RemoveAt(index);
            foreach (var kvp in step.VisibleProperties)
            {
                VisibleProperties[kvp.Key] = kvp.Value;
            }
            foreach (var kvp in step.AllProperties)
            {
                AllProperties[kvp.Key] = kvp.Value;
            }
            foreach (var child in step.Children)
            {
                Add(child);
            }
            Name = step.Name;
        }

        public QueryPlanStep FindMatchingLevel(int nestingLevel)
        {
            var parent = this;

            while (parent.Level + 1 > nestingLevel)
            {
                parent = parent.Parent;
            }
            return parent;
        }
    }
}
