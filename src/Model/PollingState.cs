/*
 * Names three polling states: still polling, not yet finalized, and finalized.
 */
namespace HibernatingRhinos.Profiler.Client.Model
{
    public enum PollingState
    {
        Polling,
        NotFinalized,
        Finalized
    }
}
