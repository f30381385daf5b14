using Caliburn.Micro;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Internal;
using HibernatingRhinos.Profiler.Client.OpenSession;
using HibernatingRhinos.Profiler.Client.Details;
using HibernatingRhinos.Profiler.Client.Shell.Settings;
using HibernatingRhinos.Profiler.Client.Tracking;
using HibernatingRhinos.Profiler.Client.WelcomeModel;

namespace HibernatingRhinos.Profiler.Client.Shell
{
    public class ApplicationTask
    {
        public static void Exit()
        {
            
            {
                PollingService.Stop();
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
