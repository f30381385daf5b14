namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class ScreenWithoutViewCache : ProfilerScreen
    {
        //we want a different view each time
        protected override void OnViewLoaded(object view)
        {
        }
    }
}
