/*
 * Event data that carries a single Alert to its handlers.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Connections
{
    public class AlertEventArgs : EventArgs
    {
        public Alert Alert { get; set; }
    }
}
