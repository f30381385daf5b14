/*
 * A filter over statement and session snapshots with validity, a tooltip and an on/off switch. It
 * also reports whether statements must load before sessions are filtered.
 */
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	public interface IFilter
	{
		bool IsValidStatement(IFilterableStatementSnapshot snapshot);
		bool IsValidSession(IFilterableSessionSnapshot snapshot);
		bool IsValid { get; }
		string ToolTip { get; }
		bool IsActive { get; set; }
		bool ShouldForceLoadStatementsBeforeSessionsIsFiltered { get; }
	}
}
