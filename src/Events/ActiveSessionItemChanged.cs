/*
 * Empty class with no members, so its type is the only information it carries.
 */
using HibernatingRhinos.Profiler.Client.Inspector;


namespace HibernatingRhinos.Profiler.Client.Events
{
	public class ActiveSessionItemChanged
	{
	}
}
