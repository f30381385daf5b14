/*
 * How serious an alert is. Higher values are worse: the client sums them to sort statements.
 */
namespace HibernatingRhinos.Profiler.BackEnd
{
	public enum Severity
	{
		PotentialIssue = 1,
		Error = 2,
		Major = 3,
	}
}
