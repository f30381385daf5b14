/*
 * Checks that WriteJson indents a JSON object by one tab per nesting level.
 */
using System;
using System.IO;
using HibernatingRhinos.Profiler.Client.Reports;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HibernatingRhinos.Profiler.Tests
{
	public class JsonExtensionsTests
	{
		[Fact]
		public void WriteJson_writes_a_report_indented_by_one_tab_a_level()
		{
			var writer = new StringWriter();

			new JObject(new JProperty("Name", "Unique Queries"), new JProperty("Queries", new JArray(1))).WriteJson(writer);

			var expected = "{\n\t\"Name\": \"Unique Queries\",\n\t\"Queries\": [\n\t\t1\n\t]\n}";
			// The expected text is written with "\n" and converted to the platform's line ending
			// before comparing.
			Assert.Equal(expected.Replace("\n", Environment.NewLine), writer.ToString());
		}
	}
}
