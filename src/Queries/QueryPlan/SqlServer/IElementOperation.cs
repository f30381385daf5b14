using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer
{
	/// <summary>
	/// Fills one query plan step from a plan XML element, with the service available to generate
	/// further steps.
	/// </summary>
	public interface IElementOperation
	{
		void Generate(XElement element, QueryPlanStep step, IElementOperationService service);
	}
}
