/*
 * What the program runs after parsing its command line; Execute returns the exit code.
 */
namespace HibernatingRhinos.Profiler.Client.Startup
{
    public interface IStartupCommand
    {
        int Execute();
    }
}
