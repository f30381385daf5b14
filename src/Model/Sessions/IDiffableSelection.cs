/*
 * Declares a pair of selected session items that can be compared, plus a set of star colors.
 */
namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public interface IDiffableSelection
	{
		bool CanDiff { get; }
		ISessionPresenterItem First { get; }
		ISessionPresenterItem Second { get; }
	}

	public enum StarColor 
	{
		Default,
		Yellow,
		Orange,
		Red,
		Green,
		Blue,
		Gray,
	}
}
