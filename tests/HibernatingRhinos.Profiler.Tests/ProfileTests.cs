/*
 * Checks that a profile's Translate replaces each [[token]] with that profile's word.
 */
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	public class ProfileTests
	{
		[Theory]
		[InlineData(SqlProfile.Name, "Recent [[statements]]", true, "Recent Statements")]
		[InlineData(SqlProfile.Name, "[[statementCount]]", false, "statementCount")]
		[InlineData(CosmosDBProfile.Name, "[[Session]] #1 of [[profile]] on a [[table]]", false, "Session #1 of Cosmos DB on a container")]
		public void Translate_puts_the_profiles_words_in_place_of_the_tokens(string profile, string text, bool capitalized, string expected)
		{
			Assert.Equal(expected, Profile.Load(profile).Translate(text, capitalized));
		}
	}
}
