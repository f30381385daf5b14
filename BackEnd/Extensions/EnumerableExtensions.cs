/*
 * Small helpers the client uses on collections and names.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace HibernatingRhinos.Profiler.BackEnd.Extensions
{
	public static class EnumerableExtensions
	{
		private static readonly Regex WordStart = new Regex(@"(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])");

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		/// <summary>
		/// "UniqueQueries" gives "Unique queries".
		/// </summary>
		public static string MakeStatementFromPascalCase(this string name)
		{
			var words = WordStart.Split(name);
			for (var i = 1; i < words.Length; i++)
				words[i] = words[i].ToLowerInvariant();
			return string.Join(" ", words);
		}
	}
}
