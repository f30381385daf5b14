/*
 * Puts a profile's words in place of the [[token]]s of a text, e.g. "Recent [[statements]]".
 * A word starts upper case when asked for or when its token does ("[[Session]] #1"); otherwise it
 * is written as the profile names it, without spaces for the tokens that become JSON and XML names.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HibernatingRhinos.Profiler.BackEnd.Profiles
{
	public static class ProfileExtensions
	{
		private static readonly Regex Token = new Regex(@"\[\[(\w+)\]\]");

		public static string Translate(this Profile profile, string text, bool capitalized = false)
		{
			var terms = profile.Terms;
			return Token.Replace(text, match =>
			{
				var token = match.Groups[1].Value;
				var word = terms.Where(x => string.Equals(x.Key, token, StringComparison.OrdinalIgnoreCase))
					.Select(x => x.Value)
					.DefaultIfEmpty(token)
					.First();
				return capitalized || char.IsUpper(token[0])
					? char.ToUpperInvariant(word[0]) + word.Substring(1)
					: word;
			});
		}
	}
}
