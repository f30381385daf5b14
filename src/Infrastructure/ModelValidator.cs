/*
 * Pairs simple string checks with error-message builders that take the field name, e.g.
 * EmptyOrNullFail("Name") gives "Name cannot be empty".
 */
using System.Text.RegularExpressions;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
    public static class ModelValidator
    {
        public static bool EmptyOrNullValidator(string value)
        {
            // True means the value is missing, the case EmptyOrNullFail describes.
            return string.IsNullOrEmpty(value);
        }

        public static string EmptyOrNullFail(string fieldName)
        {
            return $"{fieldName} cannot be empty";
        }


        public static bool EmailValidator(string value)
        {
            if (value == null)
                return false;

            return Regex.IsMatch(value, @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$", RegexOptions.IgnoreCase);
        }

        public static string EmailFail(string fieldName)
        {
            return $"{fieldName} must be a valid email address";
        }
    }
}
