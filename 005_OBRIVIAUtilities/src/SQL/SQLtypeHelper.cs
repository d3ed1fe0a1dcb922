/*
 * Maps a .NET type to the SqlDbType used for a SQL Server parameter, resolving nullable types to
 * their underlying type. The table is filled once in the static constructor and only read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace OBRIVIA.Utilities.SQL
{
    class SQLtypeHelper
    {
        private static Dictionary<Type, SqlDbType> typeMap;

        static SQLtypeHelper()
        {
            typeMap = new Dictionary<Type, SqlDbType>();

            typeMap[typeof(string)] = SqlDbType.NVarChar;
            typeMap[typeof(char[])] = SqlDbType.NVarChar;
            typeMap[typeof(byte)] = SqlDbType.TinyInt;
            typeMap[typeof(short)] = SqlDbType.SmallInt;
            typeMap[typeof(int)] = SqlDbType.Int;
            typeMap[typeof(long)] = SqlDbType.BigInt;
            typeMap[typeof(byte[])] = SqlDbType.Image;
            typeMap[typeof(bool)] = SqlDbType.Bit;
            typeMap[typeof(DateTime)] = SqlDbType.DateTime2;
            typeMap[typeof(DateTimeOffset)] = SqlDbType.DateTimeOffset;
            // Every decimal maps to Decimal, so its scale and range are kept.
            typeMap[typeof(decimal)] = SqlDbType.Decimal;
            typeMap[typeof(float)] = SqlDbType.Real;
            // Sizes line up: a 4-byte float is SQL real, and an 8-byte double is SQL float.
            typeMap[typeof(double)] = SqlDbType.Float;
            typeMap[typeof(TimeSpan)] = SqlDbType.Time;
        }

        public static SqlDbType GetDbType(Type giveType)
        {
            // If it is a nullable, grab the actual underlying
            giveType = Nullable.GetUnderlyingType(giveType) ?? giveType;
            // Example: int? becomes int above and yields Int, while Guid has no entry and throws.
            if (typeMap.ContainsKey(giveType)) {
                return typeMap[giveType];
            }
            throw new ArgumentException(giveType.FullName + " is not a supported .NET class");
        }

        public static SqlDbType GetDbType<T>() 
        {
            return GetDbType(typeof(T));
        }
    }
}
