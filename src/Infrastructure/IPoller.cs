using System;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    /// <summary>
    /// Receives each timer tick while polling, and a final call once polling is done.
    /// </summary>
    public interface IPoller
    {
        void TimerTicked(object sender, EventArgs e);
        void DonePolling();
    }
}
