/*
 * How often a command-line switch may be given.
 */
namespace HibernatingRhinos.Profiler.Client.Startup
{
    public enum ArgumentType
    {
        /// <summary>The switch may be given once.</summary>
        AtMostOnce,
        /// <summary>The switch may repeat; each value is added to an array field.</summary>
        Multiple
    }
}
