/*
 * Base for screens that poll. While the screen is active, the subclass's TimerTicked is registered
 * with the shared PollingService, and deactivation removes it, so polling stops whenever the
 * screen is not active. DonePolling and ContinuePolling only set the State that the subclass
 * reads.
 */
using System;
using log4net;
using log4net.Core;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	public abstract class PollingScreen : ScreenWithoutViewCache, IPoller
	{
		private PollingState state;

		protected PollingState State
		{
			get { return state; }
			set { state = value; }
		}

		public Action NotifyOnUpdate { get; set; }

		public abstract void TimerTicked(object sender, EventArgs e);

		public void DonePolling()
		{
			State = PollingState.NotFinalized;
		}

		public void ContinuePolling()
		{
			State = PollingState.Polling;
		}

	    public abstract void ForceUpdate();

	    protected override void OnActivate()
	    {
	        PollingService.Register(TimerTicked);
	        base.OnActivate();
	    }

	    protected override void OnDeactivate(bool close)
	    {
	        PollingService.UnRegister(TimerTicked);
	        base.OnDeactivate(close);
	    }
	}
}
