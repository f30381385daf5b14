using System;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	public interface IBackendBridge : IDisposable
	{
		BackendNotifications Notifications { get; }
		Guid Start(int port, string contextFile);
		void Clear();
		void ClearExcept(Guid[] sessionIds);
		void SaveToFile(string path);
		void DeleteTempFile();
	}
}
