/*
 * Field-only attribute that passes its argument type to the base and adds nothing of its own.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Startup
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultArgumentAttribute : ArgumentAttribute
    {
        public DefaultArgumentAttribute(ArgumentType type)
            : base(type)
        {
        }
    }
}
