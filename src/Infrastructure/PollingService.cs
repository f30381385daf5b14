/*
 * Drives every polling handler from one shared one-second DispatcherTimer. Handlers registered
 * before Start are queued, each runs once when Start is called, and then on every tick. Handlers
 * registered after Start run once immediately and then on every tick.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using log4net;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class PollingService
    {
        private static readonly DispatcherTimer Timer;
        private static bool isStarted;
        private static readonly List<System.EventHandler> runOnStart;

        static PollingService()
        {
            runOnStart = new List<System.EventHandler>();
            Timer = new DispatcherTimer{ Interval = System.TimeSpan.FromSeconds(1)};
        }

        public static void Register(System.EventHandler handler)
        {
            Timer.Tick += handler;
            if(isStarted)
                handler(Timer, System.EventArgs.Empty);
            else
                runOnStart.Add(handler);
        }

        public static void UnRegister(System.EventHandler handler)
        {
            
            Timer.Tick -= handler;
            runOnStart.Remove(handler);
        }

        public static void Start()
        {
            // Stop leaves this flag true, so handlers registered after Stop still run once
            // immediately even though the timer is idle.
            isStarted = true;
            Timer.Start();
            foreach (var eventHandler in runOnStart)
            {
                eventHandler(Timer, System.EventArgs.Empty);
            }
            runOnStart.Clear();
        }

        public static void Stop()
        {
            Timer.Stop();
        }
    }
}
