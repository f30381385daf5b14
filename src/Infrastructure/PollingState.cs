namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    /// <summary>
    /// Polling stages: still polling, not yet finalized, and finalized.
    /// </summary>
    public enum PollingState
    {
        Polling,
        NotFinalized,
        Finalized
    }
}
