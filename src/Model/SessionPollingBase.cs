/*
 * Same scheme as PollingBase<T>, except the delegate receives Session objects held directly
 * instead of ids.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public abstract class SessionPollingBase<T> : PollingBase
	{
		private readonly Func<Session, T> getSnapshot;
		private readonly Session[] sessions;

		protected abstract void Update(T snapshot);

		protected SessionPollingBase(Func<Session, T> getSnapshot, params Session[] sessions)
		{
			this.sessions = sessions;
			this.getSnapshot = getSnapshot;
		}

		/// <summary>
		/// Once Finalized, the next tick unsubscribes this handler and fetches nothing.
		/// </summary>
		public override void TimerTicked(object sender, EventArgs e)
		{
			if(state == PollingState.Finalized)
			{
				Timer.Tick -= TimerTicked;
				return;
			}
			foreach (var session in sessions)
			{
				Update(getSnapshot(session));
			}
			if (state == PollingState.NotFinalized)
				state = PollingState.Finalized;
		}

		/// <summary>
		/// Updates even when already Finalized, and finalizes a NotFinalized poller after its pass.
		/// </summary>
		public void ForceUpdate()
		{
			foreach (var session in sessions)
			{
				Update(getSnapshot(session));
			}

			if (state == PollingState.NotFinalized)
				state = PollingState.Finalized;
		}
	}
}
