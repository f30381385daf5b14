/*
 * What the backend derives from a statement's SQL: its kind, the tables it names, and the
 * formatted and short forms the client shows.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding
{
	internal static class SqlAnalyzer
	{
		private static readonly Regex Whitespace = new Regex(@"\s+");
		/// <summary>
		/// Captures the name after FROM, JOIN, INTO, UPDATE or TABLE, with brackets, quotes and
		/// dots. "FROM [dbo].[Orders] o JOIN Items" yields "[dbo].[Orders]" and "Items".
		/// </summary>
		private static readonly Regex TableNames = new Regex(@"\b(?:FROM|JOIN|INTO|UPDATE|TABLE)\s+([\w\.\[\]""`]+)", RegexOptions.IgnoreCase);
		/// <summary>
		/// A lookahead, so only the whitespace before a clause keyword matches. Format turns that
		/// whitespace into a newline and keeps the keyword: "select a from t where x=1" becomes
		/// three lines.
		/// </summary>
		private static readonly Regex Clauses = new Regex(@"\s+(?=\b(?:FROM|WHERE|(?:(?:INNER|CROSS|(?:LEFT|RIGHT|FULL)(?:\s+OUTER)?)\s+)?JOIN|GROUP\s+BY|ORDER\s+BY|HAVING|VALUES|SET|UNION|LIMIT)\b)", RegexOptions.IgnoreCase);
		/// <summary>
		/// A statement led by WITH counts as a select.
		/// </summary>
		private static readonly Regex Select = new Regex(@"^\s*(?:SELECT|WITH)\b", RegexOptions.IgnoreCase);
		private static readonly Regex Ddl = new Regex(@"^\s*(?:CREATE|ALTER|DROP|TRUNCATE)\b", RegexOptions.IgnoreCase);
		private static readonly Regex Write = new Regex(@"^\s*(?:INSERT|UPDATE|DELETE|MERGE)\b", RegexOptions.IgnoreCase);

		public static bool IsSelect(string sql)
		{
			return Select.IsMatch(sql);
		}

		public static bool IsDDL(string sql)
		{
			return Ddl.IsMatch(sql);
		}

		public static bool IsWrite(string sql)
		{
			return Write.IsMatch(sql);
		}

		public static string[] GetTables(string sql)
		{
			// "[dbo].[Orders]" becomes "dbo.Orders". Empty names are dropped, and duplicates that
			// differ only in case are kept once.
			return TableNames.Matches(sql).Cast<Match>()
				.Select(x => x.Groups[1].Value.Trim('[', ']', '"', '`').Replace("].[", ".").Replace("\".\"", "."))
				.Where(x => x.Length > 0)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.ToArray();
		}

		public static string Format(string sql)
		{
			return Clauses.Replace(sql.Trim(), Environment.NewLine);
		}

		public static string Shorten(string sql)
		{
			// Every run of whitespace, newlines included, becomes a single space.
			return Whitespace.Replace(sql.Trim(), " ");
		}
	}
}
