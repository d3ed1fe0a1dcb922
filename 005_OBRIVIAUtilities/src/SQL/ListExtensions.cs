/*
 * Copies a list of DbParameter. The new list has the source list's runtime type, and each
 * parameter is a new instance of its own runtime type with only its name, DbType and Value copied.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace OBRIVIA.Utilities.SQL
{
    public static class ListExtensions
    {
        public static T Clone<T>(this T source)
           where T : List<DbParameter>
        {
            T clonedList = (T)Activator.CreateInstance(source.GetType());

            foreach (DbParameter param in source)
            {
                DbParameter clonedParam = (DbParameter)Activator.CreateInstance(param.GetType());

                clonedParam.ParameterName = param.ParameterName;
                clonedParam.DbType = param.DbType;
                clonedParam.Value = param.Value;
                clonedList.Add(clonedParam);
            }
            return clonedList;
        }
    }

}
