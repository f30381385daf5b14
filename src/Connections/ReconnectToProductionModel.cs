/*
 * Asks, after a remote connection dropped, whether to connect again; Reconnect closes the dialog
 * and runs the connection's ReconnectAction.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Connections
{
	public class ReconnectToProductionModel : ProfilerScreen
	{
		public ReconnectToProductionModel()
		{
			DisplayName = Profile.CurrentProfileDisplayName + ": connection lost";
		}

		public Action ReconnectAction { get; set; }

		public void Reconnect()
		{
			TryClose(true);
			ReconnectAction();
		}
	}
}
