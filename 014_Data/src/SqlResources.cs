/*
 * Picks the SQL text for a database type and fills in table, schema or procedure names. Each
 * method switches on eDBType. SQL Server and Oracle get templates with quote-escaped values, and
 * MySQL column lookup uses inline parameter tokens. Types without support return an empty string,
 * and any other enum value throws ArgumentException. Schema-list queries come from configured data
 * views reached through GlobalVars.
 */
using System;
using OBRIVIA;
using OBRIVIA.norveRia;

public class SqlResources
{
    /// <summary>
    /// Resolved once, when the class is first used; only getSchemaList reads it.
    /// </summary>
    public static IGlobalVars GlobalVars = (IGlobalVars)OBRIVIA.ServiceProvider.GetService(typeof(IGlobalVars));

    /// <summary>
    /// Doubles single quotes so a value stays one literal inside '...': O'Brien becomes O''Brien.
    /// Null stays null, which string.Format inserts as empty text.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
        return value?.Replace("'", "''");
    }

    public static string getDbSchema(OBRIVIA.galriTia.eDBType dbType)
    {
        switch (dbType)
        {
            case OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER:
                return SqlStringSentences.getDbSchema;
            case OBRIVIA.galriTia.eDBType.eDBType_ORACLE:
                return OracleStringSentences.getDbSchema;
            case OBRIVIA.galriTia.eDBType.eDBType_MYSQL:
                return MySqlStringSentences.getDbSchema;
            case OBRIVIA.galriTia.eDBType.SAP:
                // Callers must treat an empty string as no query available for this type.
                return "";
            default:
                throw new ArgumentException("Invalid database type");
        }
    }

    public static string getColumnsTable(OBRIVIA.galriTia.eDBType dbType, string tablename, string schema)
    {
        switch (dbType)
        {
            case OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER:
                return string.Format(SqlStringSentences.getColumnsTable, EscapeLiteral(tablename), EscapeLiteral(schema));
            case OBRIVIA.galriTia.eDBType.eDBType_ORACLE:
                return string.Format(OracleStringSentences.getColumnsTable, EscapeLiteral(tablename), EscapeLiteral(schema));
            case OBRIVIA.galriTia.eDBType.eDBType_MYSQL:
                // The values go as DataManager's inline parameters ({~@name|DbType|size|value~}).
                return string.Format(MySqlStringSentences.getColumnsTable, "{~@TableName|16|128|" + tablename + "~}", "{~@Schema|16|128|" + schema + "~}");
            case OBRIVIA.galriTia.eDBType.SAP:
                return "";
            default:
                throw new ArgumentException("Invalid database type");
        }
    }

    public static string dropStoredProcedure(OBRIVIA.galriTia.eDBType dbType, string storedName)
    {
        switch (dbType)
        {
            case OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER:
                // The same escaped name fills both the OBJECT_ID literal and the DROP statement.
                return string.Format(SqlStringSentences.dropStoredProcedure, EscapeLiteral(storedName));
            case OBRIVIA.galriTia.eDBType.eDBType_ORACLE:
                return string.Format(OracleStringSentences.dropStoredProcedure, EscapeLiteral(storedName));
            case OBRIVIA.galriTia.eDBType.eDBType_MYSQL:
                return "";
            case OBRIVIA.galriTia.eDBType.SAP:
                return "";
            default:
                throw new ArgumentException("Invalid database type");
        }
    }

    public static string getDataTables(OBRIVIA.galriTia.eDBType dbType, string schema)
    {
        switch (dbType)
        {
            case OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER:
                return string.Format(SqlStringSentences.getDataTables, EscapeLiteral(schema));
            case OBRIVIA.galriTia.eDBType.eDBType_ORACLE:
                return string.Format(OracleStringSentences.getDataTables, EscapeLiteral(schema));
            case OBRIVIA.galriTia.eDBType.eDBType_MYSQL:
                return "";
            case OBRIVIA.galriTia.eDBType.SAP:
                return "";
            default:
                throw new ArgumentException("Invalid database type");
        }
    }    

    public static string getSchemaList(OBRIVIA.galriTia.eDBType dbType)
    {
        switch (dbType)
        {
            case OBRIVIA.galriTia.eDBType.eDBType_SQLSERVER:
                // The query text is taken from the SysObject configuration, not formatted, and
                // returned verbatim.
                return GlobalVars.ConfTokenInterface.ObjectsConfiguration["SysObject"].DataViews["sys-DbSchemas"].SQL;
            case OBRIVIA.galriTia.eDBType.eDBType_ORACLE:
                return GlobalVars.ConfTokenInterface.ObjectsConfiguration["SysObject"].DataViews["sys-DbSchemasOracle"].SQL;
            case OBRIVIA.galriTia.eDBType.eDBType_MYSQL:
                return "";
            case OBRIVIA.galriTia.eDBType.SAP:
                return "";
            default:
                throw new ArgumentException("Invalid database type");
        }
    }    
}
