/*
 * Exposes a list of statements together with the one currently chosen from it, both readable by
 * callers.
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public interface IExposeSelectableStatements
	{
		List<IStatementModel> Statements { get; }

		IStatementModel SelectedStatement { get; set; }
	}
}
