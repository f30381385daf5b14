/*
 * Wraps one enum member for binding. It pairs the member's value and integer value with a display
 * name, taken from the member's Description attribute or, if there is none, from the field name.
 * Equality and hashing use only the integer, so an instance also equals a plain int.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
    public class BindableEnum
    {
        public int UnderlyingValue { get; set; }
        public string DisplayName { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            if (obj is BindableEnum)
            {
                return UnderlyingValue == ((BindableEnum)obj).UnderlyingValue;
            }
            if (obj is int)
            {
                return UnderlyingValue.Equals((int)obj);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return UnderlyingValue.GetHashCode();
        }

        public static BindableEnum Create(object value)
        {
            // Scans the public static fields of the value's type, which for an enum are its
            // members. A value that matches no member, such as an undeclared combination, yields
            // null.
            foreach (var field in value.GetType().GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                if (field.GetValue(null).Equals(value))
                {
                    return Create(field);
                }
            }
            return null;
        }

        public static BindableEnum Create(FieldInfo field)
        {
            var descriptionAttribute =
                field.GetAttributes<DescriptionAttribute>(false).FirstOrDefault();
            var value = field.GetValue(null);
            // Example: a member declared as 3 with Description "Slow queries" gives
            // UnderlyingValue 3 and DisplayName "Slow queries".
            return new BindableEnum
            {
                Value = value,
                UnderlyingValue = Convert.ToInt32(value),
                DisplayName = descriptionAttribute != null
                    ? descriptionAttribute.Description
                    : field.Name
            };
        }
    }
}
