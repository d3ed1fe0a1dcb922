using System;
using System.Reflection;

namespace OBRIVIA.Utilities.General
{
    /// <summary>
    /// The text an enum value stands for (a page type, a node type, a translation area).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class StringEnum
    {
        /// <summary>
        /// The StringValue of the enum value, or null when the value has none.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<StringValueAttribute>()?.Value;
        }

        /// <summary>
        /// The enum value whose StringValue is the given text; null when none matches.
        /// </summary>
        public static object Parse(Type type, string stringValue, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                StringValueAttribute attr = field.GetCustomAttribute<StringValueAttribute>();
                if (attr != null && string.Equals(attr.Value, stringValue, comparison))
                {
                    return field.GetValue(null);
                }
            }
            return null;
        }
    }
}
