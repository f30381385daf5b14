using System;
using HibernatingRhinos.Profiler.BackEnd.Reports;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	public interface IBackendBridge : IDisposable
	{
		BackendNotifications Notifications { get; }
		BackendReports Reports { get; }
		Guid Start(int port, string contextFile);
		void Clear();
		void ClearExcept(Guid[] sessionIds);
		void SaveToFile(string path);
		void DeleteTempFile();
	}
}
