/*
 * Wraps a plan step for display and builds the whole child model tree in its constructor, with
 * each node holding its parent and its depth, which is 0 for a model created without a parent.
 */
using System.Collections.Generic;
using System.Linq;
using HibernatingRhinos.Profiler.Client.Queries.QueryPlan;

namespace HibernatingRhinos.Profiler.Client.Queries
{
    public class QueryPlanStepModel
	{
		private readonly QueryPlanStep step;
		private readonly QueryPlanStepModel parent;

		public QueryPlanStepModel(QueryPlanStep step) : this(step, null)
		{
		}

		public QueryPlanStepModel(QueryPlanStep step, QueryPlanStepModel parent)
		{
			this.step = step;
			this.parent = parent;
			NestedLevel = parent == null 
				? 0 
				: parent.NestedLevel + 1;
			Children = this.step.Children.Select(child => new QueryPlanStepModel(child, this)).ToList();
		}

		public int NestedLevel { get; private set; }

		public List<QueryPlanStepModel> Children { get; private set; }

		public string Name { get { return step.Name; } }

		/// <summary>
		/// Returns an empty string when the step has no Cost property, and the plan model's sorting
		/// treats that as zero.
		/// </summary>
		public string Cost
		{
			get
			{
				string value;
				return step.VisibleProperties.TryGetValue("Cost",out value) 
				    ? value 
				    : "";
			}
		}

		/// <summary>
		/// Unlike Cost, this indexes directly and throws KeyNotFoundException when the step has no
		/// Statement property.
		/// </summary>
		public string Statement { get { return step.VisibleProperties["Statement"]; } }

		public IDictionary<string, string> VisibleProperties { get { return step.VisibleProperties; } }

        public IDictionary<string, string> AllProperties { get { return step.AllProperties; } }        

		public bool IsCostly { get; set; }

		public QueryPlanStepModel Parent
		{
			get { return parent; }
		}
	}
}
