/*
 * Base for pollers that fetch a snapshot through a supplied delegate for each of a fixed set of
 * session ids and pass it to Update. A NotFinalized poller runs one more pass and becomes
 * Finalized. A Finalized poller detaches from the timer at its next tick without updating.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Model
{
    public abstract class PollingBase<T> : PollingBase
    {
        private readonly Func<Guid, T> getSnapshot;
        private readonly Guid[] sessionIds;

        protected abstract void Update(T snapshot);

        protected PollingBase(Func<Guid, T> getSnapshot, params Guid[] sessionIds)
        {
            this.sessionIds = sessionIds;
            this.getSnapshot = getSnapshot;
        }

	    public override void TimerTicked(object sender, EventArgs e)
		{
			if(state == PollingState.Finalized)
			{
				Timer.Tick -= TimerTicked;
				return;
			}
			foreach (var sessionId in sessionIds)
			{
				Update(getSnapshot(sessionId));
			}
			if (state == PollingState.NotFinalized)
				state = PollingState.Finalized;
		}

        /// <summary>
        /// Runs the same pass outside the timer and also finalizes a NotFinalized poller. Unlike a
        /// tick, it still updates when already Finalized.
        /// </summary>
        public void ForceUpdate()
        {
            foreach (var sessionId in sessionIds)
            {
                Update(getSnapshot(sessionId));
            }
            if (state == PollingState.NotFinalized)
                state = PollingState.Finalized;
        }
    }
}
