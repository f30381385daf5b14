/*
 * Fills an object's public fields from command-line arguments. Each public field is a switch named
 * after the field, given as /Name:value or -Name:value (names and enum values ignore case). A bool
 * switch may be given bare, meaning true. An array field collects the values of every repeat,
 * replacing its initial contents. A bare argument goes to the field marked DefaultArgument; with
 * no such field it is an error. Problems are reported through the reporter and make
 * ParseArguments return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace HibernatingRhinos.Profiler.Client.Startup.Logic
{
    public static class Parser
    {
        public static bool ParseArguments(string[] args, object target, Action<string> reporter)
        {
            // Only public instance fields are switches.
            var fields = target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            // Parsed values per field, in the order given. The target is written only after every
            // argument was parsed, so a failure leaves it unchanged.
            var given = new Dictionary<FieldInfo, ArrayList>();
            foreach (var arg in args)
            {
                FieldInfo field;
                string value;
                if (arg.StartsWith("/") || arg.StartsWith("-"))
                {
                    var colon = arg.IndexOf(':');
                    var name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
                    value = colon < 0 ? null : arg.Substring(colon + 1);
                    // The first field whose name matches, ignoring case, takes the switch.
                    field = fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (field == null)
                    {
                        reporter("Unknown switch /" + name);
                        return false;
                    }
                }
                else
                {
                    value = arg;
                    // A bare argument goes to the first field marked DefaultArgument.
                    field = fields.FirstOrDefault(f => f.IsDefined(typeof(DefaultArgumentAttribute), false));
                    if (field == null)
                    {
                        reporter("Unknown argument " + arg);
                        return false;
                    }
                }

                // A second occurrence of an AtMostOnce switch is an error. A non-array field
                // marked Multiple may repeat, and its last value wins.
                if (given.ContainsKey(field) && KindOf(field) == ArgumentType.AtMostOnce)
                {
                    reporter("/" + field.Name + " is given more than once");
                    return false;
                }
                // For an array field, each value is parsed as its element type.
                var elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                object parsed;
                if (TryParse(elementType, value, out parsed) == false)
                {
                    reporter("Bad value '" + value + "' for /" + field.Name + " (" + TypeName(elementType) + ")");
                    return false;
                }
                if (given.ContainsKey(field) == false)
                    given[field] = new ArrayList();
                given[field].Add(parsed);
            }

            foreach (var pair in given)
            {
                var type = pair.Key.FieldType;
                // An array gets all values in order, replacing its initial contents; any other
                // field gets the last value.
                pair.Key.SetValue(target, type.IsArray ? pair.Value.ToArray(type.GetElementType()) : pair.Value[pair.Value.Count - 1]);
            }
            return true;
        }

        public static string ArgumentsUsage(Type argumentsType)
        {
            var usage = new StringBuilder("Arguments:");
            foreach (var field in argumentsType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var elementType = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                usage.AppendLine().Append("  /").Append(field.Name);
                // A bool switch is listed without a value placeholder, since it may be given bare.
                if (elementType != typeof(bool))
                    usage.Append(":<").Append(TypeName(elementType)).Append('>');
                if (KindOf(field) == ArgumentType.Multiple)
                    usage.Append(" (may repeat)");
            }
            return usage.ToString();
        }

        private static ArgumentType KindOf(FieldInfo field)
        {
            var attribute = (ArgumentAttribute)Attribute.GetCustomAttribute(field, typeof(ArgumentAttribute));
            if (attribute != null)
                return attribute.Type;
            return field.FieldType.IsArray ? ArgumentType.Multiple : ArgumentType.AtMostOnce;
        }

        private static string TypeName(Type type)
        {
            // An enum lists its names joined by "|"; any other type shows its lower-case name,
            // such as "int32".
            return type.IsEnum ? string.Join("|", Enum.GetNames(type)) : type.Name.ToLowerInvariant();
        }

        private static bool TryParse(Type type, string value, out object parsed)
        {
            parsed = null;
            if (value == null)
            {
                // A bare switch means true, which only a bool field accepts; any other type fails
                // and is reported with an empty value.
                parsed = true;
                return type == typeof(bool);
            }
            try
            {
                // Enum names ignore case; other types convert with the invariant culture, so "1.5"
                // reads the same everywhere.
                parsed = type.IsEnum
                    ? Enum.Parse(type, value, true)
                    : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
            // Enum.Parse also takes numbers and comma-joined names, such as "7"; IsDefined rejects
            // any value that is not one single defined member.
            return type.IsEnum == false || Enum.IsDefined(type, parsed);
        }
    }
}
