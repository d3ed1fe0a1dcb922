/// <summary>
/// SQL Server text templates built on INFORMATION_SCHEMA views and sys.objects, mirroring the
/// Oracle set. SqlResources fills {0} and {1} with string.Format, and getDbSchema is returned
/// without formatting.
/// </summary>
public class SqlStringSentences
{
    public static string getDbSchema
    {
        // Flags are cast to BIT so they read as booleans. There is no owner filter, so columns of
        // every table and view visible in the current database are returned.
        get =>
        @"SELECT SC.TABLE_NAME AS TableName,SC.COLUMN_NAME AS ColumnName,SC.DATA_TYPE AS DataType,
                            CASE WHEN SC.IS_NULLABLE = 'NO' THEN CAST(0 AS BIT) ELSE CAST(1 AS BIT) END AS CanBeNull,
                            CASE WHEN FK.COLUMN_NAME IS NULL THEN CAST(0 AS BIT) ELSE CAST(1 AS BIT) END AS IsForeignKey,
                            CASE WHEN PK.COLUMN_NAME IS NULL THEN CAST(0 AS BIT) ELSE CAST(1 AS BIT) END AS IsPrimaryKey
                            FROM INFORMATION_SCHEMA.COLUMNS SC
                            LEFT JOIN (
                                SELECT KCU.COLUMN_NAME, KCU.TABLE_NAME
                                    FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE KCU
                                    INNER JOIN INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS RC ON KCU.CONSTRAINT_NAME = RC.CONSTRAINT_NAME
                            ) FK ON FK.TABLE_NAME = SC.TABLE_NAME AND SC.COLUMN_NAME = FK.COLUMN_NAME
                            LEFT JOIN (
                                SELECT c.COLUMN_NAME, c.TABLE_NAME
                                    FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc
                                    INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE c ON tc.CONSTRAINT_NAME = c.CONSTRAINT_NAME
                                    WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
                            ) PK ON PK.TABLE_NAME = SC.TABLE_NAME AND SC.COLUMN_NAME = PK.COLUMN_NAME";
    }

    public static string getColumnsTable
    {
        // {0} is the table name and {1} the schema, both compared as quoted literals.
        get => @"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = '{0}' and table_schema = '{1}'";
    }

    public static string dropStoredProcedure
    {
        // OBJECT_ID resolves {0} and the type filter accepts both SQL (P) and CLR (PC) procedures;
        // DROP runs only when such an object exists.
        get => @"IF EXISTS ( SELECT  * FROM  sys.objects WHERE object_id = OBJECT_ID(N'{0}') AND type IN ( N'P', N'PC' ) ) 
                    BEGIN
                        DROP PROCEDURE {0} 
                    END";
    }

    public static string getDataTables
    {
        // Base tables and views get different icon classes, filtered to schema {0} after the union
        // and sorted by name.
        get => @"SELECT table_name, table_schema, IconClass FROM 
                        (SELECT table_name, table_schema, 'fa fa-table' AS IconClass FROM INFORMATION_SCHEMA.tables WHERE table_type = 'BASE TABLE' 
                    UNION 
                        SELECT table_name, table_schema,'flx-icon icon-views' AS IconClass FROM INFORMATION_SCHEMA.tables WHERE table_type = 'view' ) tv 
                    WHERE table_schema = '{0}' ORDER BY table_name";
    }
}
