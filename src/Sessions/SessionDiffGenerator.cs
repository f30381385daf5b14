/*
 * Compares the statements of two session items and leaves out transactions. Each statement of the
 * first is paired with the first unpaired statement of the second that MatchWith accepts, and that
 * second statement is recorded as Matched. A first statement with no partner is recorded as
 * Removed. Any statement of the second still unrecorded after that is recorded as Added. For
 * example, first [A, B] and second [B, C] give B matched, A removed and C added.
 */
using System.Collections.Generic;
using System.Linq;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionDiffGenerator
	{
		private readonly ISessionItem first, second;

		public SessionDiffGenerator(ISessionItem first, ISessionItem second)
		{
			this.first = first;
			this.second = second;
		}

		public SessionDiffResult Generate()
		{
			var sessionDiff = new SessionDiffResult();
			// A session's statements are loaded while its screen polls; load what has not arrived yet.
			first.SessionStatements.ForceUpdate();
			second.SessionStatements.ForceUpdate();

			foreach (var statement in first.SessionStatements.Statements)
			{
				if (statement.IsTransaction)
					continue;

				var found = false;
				foreach (var secondStatement in second.SessionStatements.Statements)
				{
					// A second statement already recorded is skipped, so it pairs with at most one
					// first statement even when several first statements match it.
					if (sessionDiff.Contains(secondStatement))
						continue;
					if (statement.MatchWith(secondStatement) == false)
						continue;

					sessionDiff.Add(secondStatement, second, DiffStatus.Matched);

					found = true;
					break;
				}

				if (found == false)
				{
					sessionDiff.Add(statement, first, DiffStatus.Removed);
				}
			}

			// Every second statement still missing from the result after the pairing pass had no
			// partner in the first session.
			foreach (var statement in second.SessionStatements.Statements)
			{
				if (statement.IsTransaction)
					continue;
				if (sessionDiff.Contains(statement))
					continue;

				sessionDiff.Add(statement, second, DiffStatus.Added);
			}

			return sessionDiff;
		}
	}
}
