/*
 * A message about a remote connection (connected, disconnected, failed), for the user. A bumpable
 * alert is informational and may give way to a newer one.
 */
namespace HibernatingRhinos.Profiler.Client.Connections
{
	public class Alert
	{
		public string Message { get; set; }
		public AlertType AlertType { get; set; }
		public bool Bumpable { get; set; }
	}
}
