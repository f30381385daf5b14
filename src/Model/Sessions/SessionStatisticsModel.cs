/*
 * Holds the statement counts of one session and formats them for display. UpdateFrom copies a
 * SessionStatistics snapshot, pushes its name, warning state and suggestion state onto the
 * SessionModel, and raises a property change notification so bound views refresh.
 */
using System.ComponentModel;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Model.Sessions
{
	public class SessionStatisticsModel : PropertyChangedBase
	{
		public int NumberOfStatements { get; private set; }

		public int NumberOfCachedStatements { get; private set; }

		public int NumberOfTransactionsStatements { get; private set; }

		/// <summary>
		/// Shows the cached count only when some statements were cached: 3 cached out of 10 gives
		/// "[3 / 10]", and none cached gives "[10]".
		/// </summary>
		public string ShortDescription
		{
			get
			{
				if(NumberOfCachedStatements == 0)
					return "[" + NumberOfStatements + "]";
				return "[" + NumberOfCachedStatements + " / " + NumberOfStatements + "]";
			}
		}
		
		public string LongDescription
		{
			get
			{
				var sb = new StringBuilder();

				sb.Append("Database Statements: ").Append(NumberOfStatements).AppendLine();
				sb.Append("Transaction Statements: ").Append(NumberOfTransactionsStatements).AppendLine();

				if (NumberOfCachedStatements != 0)
				{
					sb.Append("Cached Statements: ").Append(NumberOfCachedStatements).AppendLine();
				}

				// Removes the last two characters, which are the line break appended after the
				// final line when Environment.NewLine is two characters long.
				return sb.Remove(sb.Length-2,2).ToString();
			}
		}

		public void UpdateFrom(SessionStatistics statistics, SessionModel model)
		{
				NumberOfStatements = statistics.NumberOfStatements;
				NumberOfCachedStatements = statistics.NumberOfCachedStatements;
				NumberOfTransactionsStatements = statistics.NumberOfTransactionsStatements;
				model.DisplayName = statistics.Name;
				model.SetWarnings(statistics.HasWarnings);
				model.SetSuggestions(statistics.HasSuggestions);

				NotifyOfPropertyChange(string.Empty);
		}
	}
}
