/*
 * A mutable key and value pair whose StringValue renders the value as text, replacing commas with
 * dots for decimal and double values.
 */
using System;

namespace OBRIVIA.Utilities.General
{
    public class KeyValuePairs
    {
        private string? _Key;
        private object? _Value;

        public string? Key
        {
            get => _Key;
            set => _Key = value;
        }

        public object? Value
        {
            get => _Value;
            set => _Value = value;
        }

        /// <summary>
        /// Checks the runtime type name, such as System.Decimal or System.Double, so 1.5 printed as
        /// "1,5" under a comma-decimal culture becomes "1.5". System.Single matches neither name
        /// and keeps its comma. A null Value throws NullReferenceException.
        /// </summary>
        public string? StringValue()
        {
            string typeName = _Value!.GetType().ToString();
            if (typeName.Contains("decimal", StringComparison.OrdinalIgnoreCase) || typeName.Contains("double", StringComparison.OrdinalIgnoreCase))
                return _Value.ToString()?.Replace(",", ".");
            return _Value.ToString();
        }

        public KeyValuePairs()
        {
        }

        public KeyValuePairs(string aKey, object aValue)
        {
            _Key = aKey;
            _Value = aValue;
        }
    }
}
