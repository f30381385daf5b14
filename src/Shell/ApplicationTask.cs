/*
 * Exit stops the polling service first, then shuts down the running WPF application.
 */
using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class ApplicationTask
    {
        public static void Exit()
        {
            PollingService.Stop();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
