/*
 * Holds a session's statement counts and formats them for display. UpdateFrom copies the counts
 * from backend statistics, pushes the name and the three alert flags onto the given SessionModel,
 * and then raises a change for every property.
 */
using System.Text;
using Caliburn.Micro;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Sessions
{
	public class SessionStatisticsModel : PropertyChangedBase
	{
		public int NumberOfStatements { get; private set; }
		public int NumberOfCachedStatements { get; private set; }
		public int NumberOfTransactionsStatements { get; private set; }

		public string ShortDescription
		{
			get
			{
				// 12 statements with none cached give "[12]". With 3 cached the result is "[3 /
				// 12]".
				if (NumberOfCachedStatements == 0)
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
					sb.Append("Cached Statements: ").Append(NumberOfCachedStatements).AppendLine();
				// Drops the final "\r\n" that AppendLine added. The builder always holds at least
				// two lines, so the cut cannot underrun.
				return sb.Remove(sb.Length - 2, 2).ToString();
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
			model.SetMajor(statistics.HasMajor);
            
            NotifyOfPropertyChange("");
		}
	}
}
