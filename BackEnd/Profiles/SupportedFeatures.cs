/*
 * What a profile may support; the client drops the columns, tabs and report fields of what the
 * current profile does not. An export writes each name with whether it is supported.
 */
namespace HibernatingRhinos.Profiler.BackEnd.Profiles
{
	public enum SupportedFeatures
	{
		Entities,
		QueryRowCount,
		LogDurations,
		Duration,
		CosmosDBRequestCharge,
		EntityFrameworkCoreRows,
		EntityFrameworkCoreTimings,
		ManagedIdentifers,
	}
}
