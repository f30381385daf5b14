/*
 * Polling screen that, on each timer tick, fetches one snapshot per session id through the
 * supplied function and passes each to the subclass's Update. After such a pass a NotFinalized
 * state becomes Finalized. The next tick then unregisters the screen from the polling service
 * without fetching, so a NotFinalized screen updates exactly once more.
 */
using System;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	public abstract class PollingScreen<T> : PollingScreen
    {
	    private readonly Func<Guid, T> getSnapshot;
		private readonly Guid[] sessionIds;

		protected PollingScreen(Func<Guid, T> getSnapshot, params Guid[] sessionIds)
		{
			this.sessionIds = sessionIds;
			this.getSnapshot = getSnapshot;
		}

		public override void TimerTicked(object sender,EventArgs e)
		{
		    if (State == PollingState.Finalized)
		    {
		        PollingService.UnRegister(this.TimerTicked);
		        return;//if the state was modified, should abort work
		    }

		    foreach (var sessionId in sessionIds)
		    {
		        Update(getSnapshot(sessionId));
		    }
		    
		
            if (State == PollingState.NotFinalized)
		        State = PollingState.Finalized;
		}

	    public abstract void Update(T snapshot);

	    /// <summary>
	    /// This runs whatever the state is, so a Finalized screen still refreshes once here.
	    /// </summary>
	    public override void ForceUpdate()
	    {
	        foreach (var sessionId in sessionIds)
	        {
	            Update(getSnapshot(sessionId));
	        }
            if (State == PollingState.NotFinalized)
                State = PollingState.Finalized;
	    }
	}
}
