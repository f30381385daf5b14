/*
 * Marks a field as a command-line switch of the given type. Public fields without it are switches
 * too: an array field is then Multiple, any other field AtMostOnce.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Startup
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ArgumentAttribute : Attribute
    {
        public ArgumentAttribute(ArgumentType type)
        {
            Type = type;
        }

        public ArgumentType Type { get; private set; }
    }
}
