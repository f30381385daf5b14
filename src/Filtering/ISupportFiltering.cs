/*
 * Reports whether filtering is supported, and runs a callback when that support changes.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
    public interface ISupportFiltering
    {
        bool FilteringSupported { get; }

        void CallWhenFilteringSupportedChanged(Action action);
    }
}
