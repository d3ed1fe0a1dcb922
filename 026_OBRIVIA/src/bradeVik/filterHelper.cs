/*
 * [Serializable] holder for one filter: the object and property it applies to, a path, the value
 * to compare against and a filter type string. Each property only reads and writes its backing
 * field, with no validation.
 */
using System;

namespace OBRIVIA.bradeVik
{
    [Serializable]
    public class filterHelper
    {
        private string? _ObjectName;
        private string? _ObjectProperty;
        private string? _ObjectPath;
        /// <summary>
        /// Untyped, so any value type is boxed and the filter's consumer decides how to compare it.
        /// </summary>
        private object? _Value;
        private string? _FilterType;

        public string? ObjectName
        {
            get => _ObjectName;
            set => _ObjectName = value;
        }

        public string? ObjectProperty
        {
            get => _ObjectProperty;
            set => _ObjectProperty = value;
        }

        public string? ObjectPath
        {
            get => _ObjectPath;
            set => _ObjectPath = value;
        }

        public object? Value
        {
            get => _Value;
            set => _Value = value;
        }

        public string? FilterType
        {
            get => _FilterType;
            set => _FilterType = value;
        }
    }
}
