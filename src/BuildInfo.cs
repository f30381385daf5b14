/*
 * The build number that the build stamps into this assembly (MSBuild property BuildNumber, kept as
 * the assembly metadata "BuildNumber"); a local build leaves it at PRIVATE-BUILD.
 */
using System.Linq;
using System.Reflection;

namespace HibernatingRhinos.Profiler.Client
{
	public static class BuildInfo
	{
		public static string GetCurrentBuild()
		{
			return typeof(BuildInfo).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
				.First(x => x.Key == "BuildNumber").Value;
		}
	}
}
