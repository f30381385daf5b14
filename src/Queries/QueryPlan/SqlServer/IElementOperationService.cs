using System.Xml.Linq;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer
{
	/// <summary>
	/// Turns one SQL Server plan XML element into a QueryPlanStep.
	/// </summary>
	public interface IElementOperationService
	{
		QueryPlanStep Generate(XElement element);
	}
}
