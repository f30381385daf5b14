/*
 * Writes a JSON token to a text writer indented with one tab per level, flushing both writers but
 * leaving the text writer open.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace HibernatingRhinos.Profiler.Client.Reports
{
	public static class JsonExtensions
	{
        [CLSCompliant(false)]
        public static void WriteJson(this JToken token, TextWriter writer)
		{
			var jsonWriter = new JsonTextWriter(writer)
			{
				Indentation = 1,
				IndentChar = '\t',
				Formatting = Formatting.Indented
			};
			token.WriteTo(jsonWriter);
			jsonWriter.Flush();
			writer.Flush();
		}
	}
}
