/*
 * Two alert severities, an informational notice or an error.
 */
namespace HibernatingRhinos.Profiler.Client.Connections
{
	public enum AlertType {
		Information,
		Error
	}
}
