using System;

namespace HibernatingRhinos.Profiler.Client.Tracking
{
	/// <summary>
	/// Records which screens and actions the user uses.
	/// </summary>
	public interface ITrackingService : IDisposable
	{
		void Track(string category, string action);
		void Track(string category, string action, string label);
		void Track(string category, string action, string label, int? value);
		void Initialize();
	}
}
