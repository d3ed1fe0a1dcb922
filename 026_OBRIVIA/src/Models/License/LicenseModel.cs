/*
 * License request and result shapes, plus a GetDescription extension usable on any enum. It
 * returns the text of a member's [Description] attribute when one is present and otherwise the
 * member's name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace OBRIVIA.Models.License
{
    public class SetLicenseRequest
    {
        public string? ActivationCode { get; set; }
        public string LicenseData { get; set; } = string.Empty;
    }

    public class LicenseOperationResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }

    public class LicenseRateInfo
    {
        public int Users { get; set; }
        public int Objects { get; set; }
        public int Processes { get; set; }
    }

    public static class LicenseEnumExtension
    {
        /// <summary>
        /// Looks up the member name, then the field of that name and its DescriptionAttribute,
        /// falling back to the name. A value matching no named member, such as a combined flags
        /// value or a cast integer, gets null from GetName and returns its ToString form.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            Type type = value.GetType();
            string? name = Enum.GetName(type, value);
            if (name is not null)
            {
                System.Reflection.FieldInfo? field = type.GetField(name);
                // The false argument skips inherited attributes; enum fields have none anyway, so
                // only the attribute written on the member counts.
                DescriptionAttribute? attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
                return attribute?.Description ?? name;
            }
            return value.ToString();
        }
    }
}
