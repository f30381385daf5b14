namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
	/// <summary>
	/// Produces a query plan as a root step. showRawSQL defaults to false.
	/// </summary>
	public interface IShowPlanService
	{
		QueryPlanStep GetPlan(bool showRawSQL = false);
	}
}
