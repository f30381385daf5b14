/*
 * Adds a parameterless TryClose that closes the screen with a null dialog result.
 */
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public class ProfilerScreen : Screen
    {
        public void TryClose()
        {
            TryClose(null);
        }
    }
}
