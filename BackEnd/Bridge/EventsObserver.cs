/*
 * Counts the records and capture loads that are on their way into the model, so that a caller can
 * wait until every record received so far is in it.
 */
using System;
using System.Threading;

namespace HibernatingRhinos.Profiler.BackEnd.Bridge
{
	public class EventsObserver
	{
		private readonly object sync = new object();
		private int pending;

		internal void Begin()
		{
			lock (sync)
				pending++;
		}

		internal void End()
		{
			lock (sync)
			{
				pending--;
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>
		/// Returns false when the timeout (none when null) passed first.
		/// </summary>
		public bool WaitForAllMessages(TimeSpan? timeout)
		{
			var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.Zero);
			lock (sync)
			{
				while (pending > 0)
				{
					if (timeout == null)
					{
						Monitor.Wait(sync);
						continue;
					}
					var left = deadline - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || Monitor.Wait(sync, left) == false)
						return false;
				}
				return true;
			}
		}
	}
}
