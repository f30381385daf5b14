/*
 * Describes an item a session view presents: a name, its polling views with the active one, its
 * statements, a timestamp and activation hooks.
 */
using System.Collections.Generic;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public interface ISessionPresenterItem
	{
		string Name { get; }

		IList<PollingBase> Views { get; }

		PollingBase CurrentView { get; set; }

		IExposeSelectableStatements StatementsModel { get; }

		void Activate();
		void Deactivate();
		System.DateTime Timestamp { get; }

	    /// <summary>
	    /// Receives the list the item should leave and returns an item to the caller.
	    /// </summary>
	    ISessionPresenterItem RemoveFrom(IList<ISessionPresenterItem> items);
	}
}
