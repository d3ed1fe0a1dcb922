/*
 * Maps CLR types to the SqlDbType used for a SQL Server parameter of that type. The table is
 * filled once in the static constructor. Lookups unwrap Nullable<T> first, so int? resolves like
 * int, and a type missing from the table raises ArgumentException naming it.
 */
using System.Collections.Generic;
using System.Data;

namespace App.Sql
{
    internal class SqlTypeMap
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass or an enum is not found and takes the
        /// exception path.
        /// </summary>
        private static Dictionary<System.Type, SqlDbType> map;
        static SqlTypeMap()
        {
            map = new Dictionary<System.Type, SqlDbType>();
            map[typeof(string)] = SqlDbType.NVarChar;
            map[typeof(char[])] = SqlDbType.NVarChar;
            map[typeof(byte)] = SqlDbType.TinyInt;
            map[typeof(short)] = SqlDbType.SmallInt;
            map[typeof(int)] = SqlDbType.Int;
            map[typeof(long)] = SqlDbType.BigInt;
            map[typeof(byte[])] = SqlDbType.Image;
            map[typeof(bool)] = SqlDbType.Bit;
            map[typeof(System.DateTime)] = SqlDbType.DateTime2;
            map[typeof(System.DateTimeOffset)] = SqlDbType.DateTimeOffset;
            map[typeof(decimal)] = SqlDbType.Decimal;
            map[typeof(float)] = SqlDbType.Real;
            map[typeof(double)] = SqlDbType.Float;
            map[typeof(System.TimeSpan)] = SqlDbType.Time;
        }


        public static SqlDbType GetSqlType(System.Type csType)
        {
            csType = System.Nullable.GetUnderlyingType(csType) ?? csType;
            if (map.ContainsKey(csType))
            {
                return map[csType];
            }
            throw new System.ArgumentException(csType.FullName + " is not a supported .NET class");
        }

        public static SqlDbType GetSqlType<T>()
        {
            return GetSqlType(typeof(T));
        }
    }
}
