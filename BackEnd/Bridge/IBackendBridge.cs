/*
 * Declares the backend contract the client uses: starting a listener, plus disposal.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	public interface IBackendBridge : IDisposable
	{
		Guid Start(int port, string contextFile);
	}
}
