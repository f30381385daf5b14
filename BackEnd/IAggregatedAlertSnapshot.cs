/*
 * Pairs an alert with a count; consumers can only read both.
 */
namespace HibernatingRhinos.Profiler.BackEnd
{
	public interface IAggregatedAlertSnapshot
	{
		AlertInformation Alert { get; }
		int Count { get; }
	}
}
