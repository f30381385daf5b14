/*
 * Hands out one shared instance per distinct string, from any thread, so that many equal strings
 * take the memory of one.
 */
using System.Collections.Concurrent;

namespace HibernatingRhinos.Profiler.BackEnd.Util
{
	public class ConcurrentStringPool
	{
		private readonly ConcurrentDictionary<string, string> strings = new ConcurrentDictionary<string, string>();

		public string GetOrCreate(string value)
		{
			return value == null ? null : strings.GetOrAdd(value, value);
		}
	}
}
