/*
 * Declares the contract a database-specific connector fulfils, alongside an enum of statement
 * kinds. Through it, callers obtain connections, commands, adapters and parameters, classify SQL
 * text, build paginated SQL and convert values. The members that take a DataManager receive it as
 * an argument rather than holding one.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using OBRIVIA.Utilities.General;
using OBRIVIA.Interfaces;




namespace OBRIVIA.Data
{
    #region Public Interfaces
    /// <summary>
    /// Interface for Connectors
    /// </summary>
    public interface IDataManagerConnector
    {
        /// <summary>
        /// A Connection to datase.
        /// </summary>
        /// <param name="connectionString">
        /// String which represents the connection to the database
        /// </param>
        /// <returns>
        /// A valid opened connection
        /// </returns>
        DbConnection GetDbConnection(string connectionString);
        /// <summary>
        /// Provides a Command instance.
        /// </summary>
        DbCommand GetDbCommand();

        /// <summary>
        /// DbCommand Factory.
        /// </summary>
        DbCommand GetDbCommand(string sentence, DbConnection connection);

        DbDataAdapter GetDbDataAdapter(string sentence, DbConnection connection);
        DbParameter GetDbParameter();
        /// <summary>
        /// Overload that lets the caller set the parameter's name, DbType and size in one call
        /// instead of assigning them afterwards.
        /// </summary>
        DbParameter GetDbParameter(string paramName, DbType paramType, int size);
        /// <summary>
        /// Translates an integer type code into a standard DbType.
        /// </summary>
        DbType GetStandardDbType(int customParamType);
        DataTable GetTableDefaults(DataManager dm, string TableName);

        DataTable GetObjectSchema(DataManager dm, string tableName, string schema);
        /// <summary>
        /// Returns an int, so whatever identity the insert produces comes back to the caller as
        /// that type.
        /// </summary>
        int InsertRowAndReturnIdentity(DataManager dm, string tableName, string schema, string sql);
        /// <summary>
        /// Database Specific Prefix for Parameters.
        /// </summary>
        string ParameterNamePrefix { get; }

        /// <summary>
        /// Database Specific Prefix for Binding.
        /// </summary>
        string ParameterBindPrefix { get; }
        string OpenQuote { get; }
        string CloseQuote { get; }
        string ConvertFunctionString(DbType datatype, string datafield);
        /// <summary>
        /// Each classifier in this group returns a bool and can hand back error text through the
        /// ref lerror argument.
        /// </summary>
        bool IsSelect(string sentence, ref string lerror);
        bool IsMultiSelect(string sentence, ref string lerror);
        bool IsInsert(string sentence, ref string lerror);
        bool IsUpdate(string sentence, ref string lerror);
        bool IsDelete(string sentence, ref string lerror);
        /// <summary>
        /// Besides the bool result, this classifier reports a procedure name and a parameter count
        /// through its ref arguments.
        /// </summary>
        bool IsStored(string sentence, ref string lerror, ref string procedureName, ref int parameters);
        /// <summary>
        /// The DataTable is passed by ref so an implementation can fill it, and the parameter list
        /// may be omitted, which leaves it null.
        /// </summary>
        bool TestSql(DataManager dm, string SqlSentence, ref DataTable dt, List<DbParameter> @params = null);
        void DeriveParameters(DbCommand cmd);
        /// <summary>
        /// Omitting the stored argument leaves it null.
        /// </summary>
        void ClearParamsCache(string cnnstring, string stored = null);
        bool GetStoredResult(DbCommand cmd);
        string GetPaginatedSql(string SQLSentence, int FromRowNumber, int ToRowNumber);
        bool DropTable(DataManager dm, string tableName);
        object ConvertValue(object Value, DbType dbType);
        /// <summary>
        /// Returns an Exception rather than being declared to throw, so the caller decides whether
        /// to throw it.
        /// </summary>
        Exception ProcessError(Exception e, string ErrorMessage = null);
        string GetSqlFilter(string SqlFilter,string GetSqlFilter);
        object parseBoolean(string value);
    }

    #endregion
    #region Public enums
    /// <summary>
    /// READ through DELETE take the implicit values 0 to 3, while OTHER is pinned to -1 so it stays
    /// apart from them.
    /// </summary>
    public enum eDBAction
    {
        READ,
        INSERT,
        UPDATE,
        DELETE,
        OTHER = -1
    }
    #endregion
}
