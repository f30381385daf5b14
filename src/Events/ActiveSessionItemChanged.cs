/*
 * Empty class with no members, so its type is the only information it carries.
 */


namespace HibernatingRhinos.Profiler.Client.Events
{
	public class ActiveSessionItemChanged
	{
	}
}
