/*
 * Base for models that poll on one shared 250 ms Windows Forms timer. The static Start and Stop
 * methods affect every instance. Activate subscribes TimerTicked only when the model is not
 * already selected, and Deactivate reverses it.
 */
using System;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Model
{
	using System.Windows.Forms;

	public abstract class PollingBase : SelectionBase
	{
		[CLSCompliant(false)]
		protected static readonly Timer Timer;
		[CLSCompliant(false)]
		protected PollingState state;

		static PollingBase()
		{
			Timer = new Timer
			{
				Interval = 250
			};
		}

		public static void Start()
		{
			Timer.Start();
		}
		
		public static void Stop()
		{
			Timer.Stop();
		}

		public abstract void TimerTicked(object sender, EventArgs e);

		protected virtual void OnActivate()
		{
		}

		public virtual void Activate()
		{
			// The IsSelected guard keeps repeated Activate calls from adding the handler twice.
			if (IsSelected)
				return;
			IsSelected = true;
			Timer.Tick += TimerTicked;
			OnActivate();
		}

		public virtual void Deactivate()
		{
			if (IsSelected == false)
				return;
			IsSelected = false;
			Timer.Tick -= TimerTicked;
		}

		public void DonePolling()
		{
			state = PollingState.NotFinalized;
		}
	}
}
